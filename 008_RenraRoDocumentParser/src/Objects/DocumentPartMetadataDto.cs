/*
 * Adds ids to the shared document metadata that tie a record to a document, a part within it and
 * an element within that part, plus a creator string.
 */
using System;

namespace RenraRo.DocumentParser.Objects {
    /// <summary>
    /// Marked serializable, so field-based serializers store the private backing fields below.
    /// </summary>
    [System.Serializable]
    public class DocumentPartMetadataDto : DocumentBaseMetadataDto {
        private string _documentId;
        private string _partId;
        private string _elementId;
        private string _creator;

        public string DocumentId {
            get { return _documentId; }
            set { _documentId = value; }
        }
        public string PartId {
            get { return _partId; }
            set { _partId = value; }
        }
        public string ElementId {
            get { return _elementId; }
            set { _elementId = value; }
        }
        public string Creator {
            get { return _creator; }
            set { _creator = value; }
        }
    }
}
