/*
 * Serializable payload of a document part: its title, HTML body, a list of part metadata and its
 * media items.
 */
using System;
using System.Collections.Generic;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentPartDataDto : DocumentItemBaseDto
    {

        public string Title { get; set; }
        public string Html { get; set; }

        public List<DocumentPartMetadataDto> Metadata { get; set; }

        public List<DocumentMediaDto> LMedia { get; set; }


    }
}
