/*
 * Serializable list-entry view of a document. It inherits Id and carries the title, project, date,
 * authors, document type and edit and remove flags. The constructors grow in length, and each
 * fills more of these properties than the one before. Anything a constructor does not take keeps
 * its default: null, false, or the enum's zero value.
 */
using RenraRo.DocumentParser.Constants;
using RenraRo.DocumentParser.Objects;
using System;
using System.Collections.Generic;

namespace RenraRo.DocumentParser.Objects
{
    [Serializable]
    public class DocumentListDto : DocumentItemBaseDto
    {
        /// <summary>
        /// Leaves every property at its default, including a null Id.
        /// </summary>
        public DocumentListDto()
        {

        }

        public DocumentListDto(string id, string title)
        {
            Id = id;
            Title = title;
        }

        public DocumentListDto(string id, string title, int? projId, string projTitle)
        {
            Id = id;
            Title = title;
            ProjectId = projId;
            ProjectTitle = projTitle;
        }

        public DocumentListDto(string id, string title, int? projId, string projTitle, DateTime? date, List<string> authors)
        {
            Id = id;
            Title = title;
            ProjectId = projId;
            ProjectTitle = projTitle;
            Date = date;
            Authors = authors;
        }

        /// <summary>
        /// docType is cast straight to DocumentTypeEnum with no range check, so any int is
        /// accepted, including one with no named member.
        /// </summary>
        public DocumentListDto(string id, string title, int? projId, string projTitle, DateTime? date, List<string> authors, int docType)
        {
            Id = id;
            Title = title;
            ProjectId = projId;
            ProjectTitle = projTitle;
            Date = date;
            Authors = authors;
            DocumentType = (DocumentTypeEnum)docType;
        }

        /// <summary>
        /// This is the only constructor that sets CanEdit and CanRemove; the others leave both
        /// false.
        /// </summary>
        public DocumentListDto(string id, string title, int? projId, string projTitle, DateTime? date, List<string> authors, int docType, bool canEdit, bool canRemove)
        {
            Id = id;
            Title = title;
            ProjectId = projId;
            ProjectTitle = projTitle;
            Date = date;
            Authors = authors;
            DocumentType = (DocumentTypeEnum)docType;
            CanEdit = canEdit;
            CanRemove = canRemove;
        }


        public string Title { get; set; }
        /// <summary>
        /// Nullable: it stays null when the constructor used takes no project id or is passed null.
        /// </summary>
        public int? ProjectId { get; set; }
        public string ProjectTitle { get; set; }
        public DateTime? Date { get; set; }
        public List<string> Authors { get; set; }
        public DocumentTypeEnum DocumentType { get; set; }
        public bool CanEdit { get; set; }
        public bool CanRemove { get; set; }
    }
}
