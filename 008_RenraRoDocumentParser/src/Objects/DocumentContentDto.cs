/*
 * Serializable document content that holds a title, date, authors, document type, media and
 * keyword counts, a metadata list and a tree of parts. Reading LPart walks that tree and sets each
 * part's Level by depth before handing it back.
 */
using RenraRo.DocumentParser.Constants;
using RenraRo.DocumentParser.Objects;
using System;
using System.Collections.Generic;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentContentDto : DocumentItemBaseDto
    {

        private List<DocumentPartDto> _lPart;
        public int MediaCount { get; set; }
        public int KeywordCount { get; set; }
        public List<DocumentBaseMetadataDto> MetadataList { get; set; }
        public string Title { get; set; }
        public DateTime? Date { get; set; }
        public List<string> Authors { get; set; }
        public DocumentTypeEnum DocumentTypeEnum { get; set; }

        public DocumentContentDto()
            : base()
        {
            // Goes through the setter, so a new instance starts with an empty part list rather
            // than null.
            LPart = new List<DocumentPartDto>();
        }

        public List<DocumentPartDto> LPart
        {
            get
            {
                // Every read of LPart rewrites Level on all reachable parts, so top parts get 1,
                // their children 2, and so on. A null list is returned unchanged.
                if (_lPart != null)
                {
                    SetDepthLevel(_lPart, 1);
                }
                return _lPart;
            }
            set
            {
                _lPart = value;
            }
        }

        /// <summary>
        /// Recursive depth-first walk: for a part at level 2 whose LPart holds two children, both
        /// children are set to 3. The recursion stops where a part's LPart is null.
        /// </summary>
        private void SetDepthLevel(IEnumerable<DocumentPartDto> list, int lvl = 1)
        {
            foreach (var p in list)
            {
                p.Level = lvl;
                if (p.LPart != null)
                {
                    SetDepthLevel(p.LPart, lvl + 1);
                }
            }
        }
    }
}
