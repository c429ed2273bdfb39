/*
 * Serializable data holder for one metadata entry: an integer Id, a metadata type value, the
 * metadata text and optional create and edit dates.
 */
using RenraRo.DocumentParser.Constants;
using RenraRo.DocumentParser.Objects;
using System;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentBaseMetadataDto
    {
        public int Id { get; set; }
        public DocumentPartMetadataTypeEnum MetadataType { get; set; }
        public string Metadata { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? EditDate { get; set; }

        public DocumentBaseMetadataDto()
        {

        }

    }
}
