using System;
using System.Collections.Generic;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentPartDto : DocumentItemBaseDto
    {
       
        public DocumentPartDto()
        {
        }
        /// <summary>
        /// Construtor da parte documental, com a sua Id preenchida
        /// </summary>
        /// <param name="id">Id original da parte (quando veio da api)</param>
        /// <param name="id2">Novo id preenchido após o preenchimento no servidor</param>
        /// <param name="parentId">Id da parte pai, caso não seja a parte-raiz do documento</param>
        /// <param name="no">Numero hieraquico da parte</param>
        public DocumentPartDto(string id, string id2, string parentId, string no, string title, bool hasData, List<DocumentPartDto> lSubPart = null)
        {
            Id = id;
            Id2 = id2;
            ParentId = parentId;
            Title = title;
            HasData = hasData;
            No = no;
            // Leaving out the sub-parts keeps LPart null, which makes the part a leaf.
            LPart = lSubPart;
        }


        /// <summary>
        /// An int, unlike the string Id from the base class.
        /// </summary>
        public int IdOriginal { get; set; }
        /// <summary>
        /// Id da parte (preenchido somente no servidor, para poder manter aqui a estrutura cliente/fonte)
        /// </summary>
        public string Id2 { get; set; }
        public string ParentId { get; set; }

        public string ParentDocumentId { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Tem dados (como conteudo, midia, etc)
        /// </summary>
        public bool HasData { get; set; }


        /// <summary>
        ///  Dados da parte: conteudo, keywords, media, etc
        /// </summary>
        public DocumentPartDataDto Data { get; set; }

        /// <summary>
        /// Sub partes
        /// </summary>
        public List<DocumentPartDto> LPart { get; set; }

        /// <summary>
        /// Stays 0 until the part is read through DocumentContentDto.LPart, which sets its depth
        /// starting at 1.
        /// </summary>
        public int Level { get; set; }


        public bool IsLastLevel
        {
            get
            {
                // Only null counts as a leaf; an empty list makes IsLastLevel false.
                return LPart == null;
            }
        }

        public string No { get; set; }
    }
}
