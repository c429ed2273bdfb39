/*
 * Holds the fixed element and attribute names, plus single-letter media-type codes, that make up a
 * document's XML layout, so code that reads or writes that XML can share one spelling. Every value
 * is a compile-time constant except one static list that groups the media container names for
 * callers that need to go over them together.
 */
using System.Collections.Generic;

namespace RenraRo.DocumentParser.Constants {
    public static class RadDocumentXmlNodeName {
        public const string RootNodeName = "root";
        /// <summary>
        /// Media types are stored as these one-letter codes, separate from the longer container
        /// node names further down.
        /// </summary>
        public const string MediaTypeImage = "i";
        public const string MediaTypeAudio = "a";
        public const string MediaTypeVideo = "v";
        public const string MediaTypeMultiVideo = "l";
        public const string MediaTypeMisqFile = "m";

        public const string PartNodeName = "part";
        public const string HtmlNodeName = "html";
        public const string AttrNodeName = "ns_attributes";

        /// <summary>
        /// Several constants here and below have the same value "id" (part, table and media ids),
        /// so a name can only be matched against the node kind it is read from.
        /// </summary>
        public const string PartNodeAttrId = "id";
        public const string PartNodeAttrId2 = "id2";
        public const string PartNodeAttrParentId = "parentid";
        public const string PartNodeAttrNumber = "number";
        public const string PartNodeAttrDepth = "depth";
        public const string PartNodeAttrName = "name";

        public const string TableNodeName = "table";
        public const string TableIdNodeName = "id";

        public const string MediaNodeName = "media";
        public const string ImagesNodeName = "images";
        public const string AudiosNodeName = "audios";
        public const string VideosNodeName = "videos";
        public const string MultiVideosNodeName = "multiVideos";
        public const string MisqFilesNodeName = "misqFiles";
        public const string KeywordsNodeName = "keywords";

        public const string MedNodeAttrId = "id";
        public const string MedNodeAttrGuid = "guid";
        public const string MedNodeAttrFileName = "fileName";

        public const string MedNodeAttrMediaName = "mediaName";
        public const string MedNodeAttrMediaDocText = "mediaDocText";
        public const string MedNodeAttrMediaDescription = "mediaDescription";
        public const string MedNodeAttrMediaShowInWeb = "mediaShowInWebText";
        public const string MedNodeAttrMediaPartPositionIndex = "mediaPartPositionIndex";

        public const string KeywordDetailNodeName = "keywordDetail";
        public const string KeywordNodeAttrKey = "keywordKey";
        public const string KeywordNodeAttrText = "keywordText";

        /// <summary>
        /// Lists the five media container names in a fixed order; the keywords container is not
        /// included, so a loop over this list does not reach keyword details.
        /// </summary>
        public static List<string> MediaNodeNameList = new List<string>() {
            ImagesNodeName,
            AudiosNodeName,
            VideosNodeName,
            MultiVideosNodeName,
            MisqFilesNodeName
        };
    }
}
