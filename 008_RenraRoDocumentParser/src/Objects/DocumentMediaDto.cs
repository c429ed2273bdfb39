/*
 * Serializable description of one media item tied to a document part. It holds the media type,
 * title, description, URL and thumbnail URL, file name, and the item's position index within its
 * part.
 */
using RenraRo.DocumentParser.Constants;
using RenraRo.DocumentParser.Objects;
using System;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentMediaDto : DocumentItemBaseDto
    {
        public DocumentMediaDto()
        {

        }

        /// <summary>
        /// Sets nine properties. IdOriginal, MediaName and MediaDocText are not parameters here and
        /// stay null.
        /// </summary>
        public DocumentMediaDto(string id, DocumentMediaTypeEnum mediaType, string title, string description, string url, string thumbnailUrl, bool showInWebText, string fileName, int partPosIndex)
        {
            Id = id;
            MediaType = mediaType;
            Title = title;
            Description = description;
            Url = url;
            ThumbnailUrl = thumbnailUrl;
            ShowInWebText = showInWebText;
            FileName = fileName;
            PartPositionIndex = partPosIndex;

        }
        public DocumentMediaTypeEnum MediaType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }

        public string Url { get; set; }
        public string ThumbnailUrl { get; set; }

        public bool ShowInWebText { get; set; }
        public int PartPositionIndex { get; set; }

        /// <summary>
        /// A string here, unlike the int IdOriginal on DocumentPartDto.
        /// </summary>
        public string IdOriginal { get; set; }

        public string FileName { get; set; }
        public string MediaName { get; set; }

        public string MediaDocText { get; set; }
    }
}
