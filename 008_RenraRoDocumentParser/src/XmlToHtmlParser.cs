/*
 * Reads the `part` elements of an already loaded XML document and produces DTOs in two shapes.
 * GetDocumentContentData builds a tree of part headers, linking each part to its `parentid`.
 * GetDocumentPartsData and GetDocumentPartData return flat part content: title, the `html` child's
 * text, and media lists read from `ns_attributes`. Each entry point first stores its settings in
 * AsyncLocal-backed properties, and the private media parser later reads them. IsPreview is set
 * only by GetDocumentContentData, so the part-data calls build URLs with whatever value the
 * current flow last set, which is false by default.
 */
using RenraRo.DocumentParser.Constants;
using RenraRo.DocumentParser.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

namespace RenraRo.DocumentParser
{
    /// <summary>
    /// Static parser. State set by one public call is read by later private calls; that state
    /// follows the caller's execution flow, so concurrent callers each keep their own.
    /// </summary>
    public static class XmlToHtmlParser
    {
        /// <summary>
        /// AsyncLocal values flow into work started from the setting context, but changes made
        /// inside an awaited callee do not flow back to the caller.
        /// </summary>
        private static readonly AsyncLocal<string> MediaUrlLocal = new AsyncLocal<string>();
        private static readonly AsyncLocal<string> MediaThumbnailUrlLocal = new AsyncLocal<string>();
        private static readonly AsyncLocal<bool> IsPreviewLocal = new AsyncLocal<bool>();

        private static string MediaUrl { get { return MediaUrlLocal.Value; } set { MediaUrlLocal.Value = value; } }
        private static string MediaThumbnailUrl { get { return MediaThumbnailUrlLocal.Value; } set { MediaThumbnailUrlLocal.Value = value; } }
        private static bool IsPreview { get { return IsPreviewLocal.Value; } set { IsPreviewLocal.Value = value; } }

        public static DocumentContentDto GetDocumentContentData(XmlDocument xDoc, string docId)
        {
            // The comparison is exact and case-sensitive, so only the literal "preview" switches
            // media URLs to local file paths.
            IsPreview = docId == "preview";
            var document = ParseXmlParts(xDoc, docId);
            return document;
        }

        private static DocumentContentDto ParseXmlParts(XmlDocument xDoc, string docId)
        {
            var document = new DocumentContentDto();
            var lParts = new List<DocumentPartDto>();

            // GetElementsByTagName finds `part` elements at any depth, in document order, so a
            // parent must appear before its children to be nested under them.
            var partNodes = xDoc.GetElementsByTagName("part");
            var handledIds = new List<string>();
            foreach (XmlNode part in partNodes)
            {
                var attrs = part.Attributes;
                if (attrs != null)
                {
                    AddPartToTree(part, attrs, lParts, handledIds);
                }
            }

            document.Id = docId;
            document.LPart = lParts;
            return document;
        }

        /// <summary>
        /// A part becomes a top-level entry unless its parentid is an id that was already handled,
        /// in which case it is attached below that parent. For example, with A(id 1), B(id 2,
        /// parentid 1) and C(id 3, parentid 2), A is top-level, B goes under A, and C goes under B.
        /// </summary>
        private static void AddPartToTree(
            XmlNode part,
            XmlAttributeCollection attrs,
            List<DocumentPartDto> lParts,
            List<string> handledIds)
        {
            var id = TryGetAttrValue(attrs, "id");
            var id2 = TryGetAttrValue(attrs, "id2");
            var parentId = TryGetAttrValue(attrs, "parentid");
            var name = TryGetAttrValue(attrs, "name");
            var number = TryGetAttrValue(attrs, "number");
            var isPartHtmlNotEmpty = false;
            var htmlNode = part.SelectSingleNode("html");
            // The flag is true only when a direct `html` child exists and its text is not blank;
            // whitespace-only content counts as empty.
            if (htmlNode != null) isPartHtmlNotEmpty = !string.IsNullOrWhiteSpace(htmlNode.InnerText);
            // A missing parentid reads as an empty string, so such a part normally lands at the
            // top level.
            if (!handledIds.Contains(parentId))
            {
                if (lParts == null) lParts = new List<DocumentPartDto>();
                lParts.Add(new DocumentPartDto(id, id2, parentId, number, name, isPartHtmlNotEmpty, null));
                handledIds.Add(id);
            }
            else
            {
                AddPartAsSubpart(part, attrs, lParts);
                handledIds.Add(id);
            }
        }

        /// <summary>
        /// Searches the tree depth-first for the entry whose Id equals the part's parentid,
        /// appending a new child DTO there. Each entry's children are checked before its next
        /// sibling.
        /// </summary>
        private static void AddPartAsSubpart(XmlNode part, XmlAttributeCollection attrs, List<DocumentPartDto> lParts, bool found = false)
        {
            if (found) return;
            var id = TryGetAttrValue(attrs, "id");
            var id2 = TryGetAttrValue(attrs, "id2");
            var parentId = TryGetAttrValue(attrs, "parentid");
            var name = TryGetAttrValue(attrs, "name");
            var number = TryGetAttrValue(attrs, "number");
            var isPartHtmlNotEmpty = false;
            var htmlNode = part.SelectSingleNode("html");
            if (htmlNode != null) isPartHtmlNotEmpty = !string.IsNullOrWhiteSpace(htmlNode.InnerText);

            // On a match, the child list is created if needed, the child is added, and the loop
            // stops at this level.
            foreach (var p in lParts)
            {
                if (p.Id == parentId)
                {
                    if (p.LPart == null) p.LPart = new List<DocumentPartDto>();
                    p.LPart.Add(new DocumentPartDto(id, id2, parentId, number, name, isPartHtmlNotEmpty, null));
                    lParts[lParts.IndexOf(p)] = p;
                    found = true;
                    break;
                }
                // If this entry is not the parent, the search goes down into its children before
                // moving to the next sibling.
                if (p.LPart != null)
                {
                    AddPartAsSubpart(part, attrs, p.LPart, found);
                }
            }
        }

        /// <summary>
        /// Sets the media URL bases for this flow and then maps every `part` element, nested ones
        /// included, into a flat list in document order.
        /// </summary>
        public static List<DocumentPartDataDto> GetDocumentPartsData(
            XmlDocument xDoc,
            string mediaUrl,
            string mediaThumbnailUrl)
        {
            MediaUrl = mediaUrl;
            MediaThumbnailUrl = mediaThumbnailUrl;
            var documentPartsData = ParseXmlPartData(xDoc);
            return documentPartsData;
        }

        /// <summary>
        /// Returns the first part whose id attribute equals partId. If none matches, it returns an
        /// empty DocumentPartDataDto rather than null.
        /// </summary>
        public static DocumentPartDataDto GetDocumentPartData(
            XmlDocument xDoc,
            string partId,
            string mediaUrl,
            string mediaThumbnailUrl)
        {
            MediaUrl = mediaUrl;
            MediaThumbnailUrl = mediaThumbnailUrl;
            var partData = new DocumentPartDataDto();
            var partNodes = xDoc.GetElementsByTagName("part");
            foreach (XmlNode part in partNodes)
            {
                var attrs = part.Attributes;
                // A part without an id reads as an empty string, so passing "" matches the first
                // such part.
                if (attrs != null && TryGetAttrValue(attrs, "id") == partId)
                {
                    partData = MapXmlPartData(part, attrs);
                    break;
                }
            }

            return partData;
        }

        private static List<DocumentPartDataDto> ParseXmlPartData(XmlDocument xDoc)
        {
            var documentPartsData = new List<DocumentPartDataDto>();
            var partNodes = xDoc.GetElementsByTagName("part");
            foreach (XmlNode part in partNodes)
            {
                var attrs = part.Attributes;
                if (attrs != null)
                {
                    documentPartsData.Add(MapXmlPartData(part, attrs));
                }
            }

            return documentPartsData;
        }

        /// <summary>
        /// LMedia is assigned only when the part has a direct `ns_attributes` child; otherwise the
        /// DTO keeps its default.
        /// </summary>
        private static DocumentPartDataDto MapXmlPartData(XmlNode part, XmlAttributeCollection attrs)
        {
            var partData = new DocumentPartDataDto();
            var htmlNode = part.SelectSingleNode("html");
            var attrsNode = part.SelectSingleNode("ns_attributes");
            if (attrsNode != null) partData.LMedia = ParseXmlMedia(attrsNode);
            partData.Id = TryGetAttrValue(attrs, "id");
            partData.Title = TryGetAttrValue(attrs, "name");
            // InnerText gives the text content of `html`, so markup is expected to be stored as
            // text or CDATA; Html is null when the element is absent.
            partData.Html = htmlNode != null ? htmlNode.InnerText : null;
            return partData;
        }

        /// <summary>
        /// Each child of `ns_attributes` is a media group, and its name sets the MediaType. Each
        /// child of a group that has attributes becomes one DocumentMediaDto.
        /// </summary>
        private static List<DocumentMediaDto> ParseXmlMedia(XmlNode attrsNode)
        {
            var lMedia = new List<DocumentMediaDto>();
            var nsAttrsNodes = attrsNode.ChildNodes;
            foreach (XmlNode nsAttrs in nsAttrsNodes)
            {
                if (!nsAttrs.HasChildNodes) continue;
                // Only groups with children and a name in the known list are read, which keeps
                // GetMediaType from throwing for other elements.
                if (!RadDocumentXmlNodeName.MediaNodeNameList.Contains(nsAttrs.Name)) continue;

                foreach (XmlNode medNode in nsAttrs.ChildNodes)
                {
                    // Text and comment nodes have no attribute collection, so only elements are
                    // taken as media items.
                    if (medNode.Attributes == null) continue;

                    var id = TryGetNodeAttrValue(medNode, "id");
                    var guid = TryGetNodeAttrValue(medNode, "guid");
                    var fileName = TryGetNodeAttrValue(medNode, "fileName");
                    var mediaName = TryGetNodeAttrValue(medNode, "mediaName");
                    var mediaDocText = TryGetNodeAttrValue(medNode, "mediaDocText");
                    var mediaDescription = TryGetNodeAttrValue(medNode, "mediaDescription");
                    var partPositionIndex = 0;
                    var showInWeb = false;
                    // A missing or unparsable flag stays false, and a missing or unparsable
                    // position index stays 0.
                    if (medNode.Attributes["mediaShowInWebText"] != null)
                    {
                        bool.TryParse(medNode.Attributes["mediaShowInWebText"].Value, out showInWeb);
                    }
                    if (medNode.Attributes["mediaPartPositionIndex"] != null)
                    {
                        int.TryParse(medNode.Attributes["mediaPartPositionIndex"].Value, out partPositionIndex);
                    }
                    var thumbUrl = string.Empty;
                    string url;
                    if (IsPreview)
                    {
                        url = $"{MediaUrl}{guid}{Path.GetExtension($"{MediaUrl}\\{fileName}")}";
                        var thmbName = $"{guid}_thmb";
                        var fileUrl = MediaUrl.Replace("file:///", "");
                        var thmbDir = new DirectoryInfo(fileUrl);
                        // The first file named "{guid}_thmb" with any extension is used; with
                        // none, ThumbnailUrl stays empty.
                        var thmbFiles = thmbDir.GetFiles($"{thmbName}.*");
                        if (thmbFiles.Length > 0)
                        {
                            var thmbFI = thmbFiles[0];
                            thumbUrl = MediaUrl + thmbFI.Name;
                        }
                    }
                    else
                    {
                        // Outside preview, the guid is appended straight to both bases, and the
                        // thumbnail base is followed by a "&size=30" query parameter.
                        url = $"{MediaUrl}{guid}";
                        thumbUrl = $"{MediaThumbnailUrl}{guid}&size=30";
                    }
                    // The title prefers mediaDocText, then mediaName, and falls back to an empty
                    // string.
                    var title = string.IsNullOrEmpty(mediaDocText) ? (string.IsNullOrEmpty(mediaName) ? "" : mediaName) : mediaDocText;
                    lMedia.Add(new DocumentMediaDto
                    {
                        IdOriginal = id,
                        Id = guid,
                        MediaType = GetMediaType(nsAttrs.Name),
                        Description = mediaDescription,
                        Url = url,
                        ThumbnailUrl = thumbUrl,
                        ShowInWebText = showInWeb,
                        Title = title,
                        FileName = fileName,
                        MediaName = mediaName,
                        MediaDocText = mediaDocText,
                        PartPositionIndex = partPositionIndex
                    });
                }
            }

            // Sorting happens only if some index is above 0. OrderBy is stable, so indexes [2, 0,
            // 1] become [0, 1, 2], and equal indexes keep document order.
            if (lMedia.Any(p => p.PartPositionIndex > 0))
                lMedia = lMedia.OrderBy(p => p.PartPositionIndex).ToList();
            return lMedia;
        }

        /// <summary>
        /// Maps a media group element name to its enum value by exact, case-sensitive comparison.
        /// Any other name throws.
        /// </summary>
        private static DocumentMediaTypeEnum GetMediaType(string name)
        {
            if (name == "images") return DocumentMediaTypeEnum.Image; 
            if (name == "audios") return DocumentMediaTypeEnum.Audio;
            if (name == "videos") return DocumentMediaTypeEnum.Video;
            if (name == "multiVideos") return DocumentMediaTypeEnum.MultiVideo;
            if (name == "misqFiles") return DocumentMediaTypeEnum.MisqFile;
            throw new Exception($"Error parsing media type. Unknown media type {name}.");
        }

        /// <summary>
        /// A missing attribute yields an empty string instead of null, so callers never need a null
        /// check.
        /// </summary>
        private static string TryGetNodeAttrValue(XmlNode medNode, string attrId)
        {
            if (medNode.Attributes[attrId] != null)
                return medNode.Attributes[attrId].Value;
            return "";
        }

        /// <summary>
        /// Same rule as above, applied to a part's attribute collection.
        /// </summary>
        private static string TryGetAttrValue(XmlAttributeCollection attr, string attrId)
        {
            if (attr[attrId] != null)
                return attr[attrId].Value;
            return "";
        }
    }
}
