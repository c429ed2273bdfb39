/*
 * Extends a document list entry with a study plan id and a study module id, and sets every
 * inherited and new field through one constructor.
 */
using System;
using System.Collections.Generic;
using RenraRo.DocumentParser.Constants;

namespace RenraRo.DocumentParser.Objects
{
    public class DocumentAdaptedListDto : DocumentListDto
    {
        private int _studyPlanId;
        private int _studyModuleId;

        public int StudyPlanId
        {
            get => _studyPlanId;
            set => _studyPlanId = value;
        }

        public int StudyModuleId
        {
            get => _studyModuleId;
            set => _studyModuleId = value;
        }

        /// <summary>
        /// projId and date can be null, but studyPlanId and studyModuleId are plain ints, so every
        /// entry must be given values for both.
        /// </summary>
        public DocumentAdaptedListDto(string id, string title, int? projId, string projTitle, DateTime? date, List<string> authors, int docType, bool canEdit, bool canRemove, int studyPlanId, int studyModuleId)
        {
            Id = id;
            Title = title;
            ProjectId = projId;
            ProjectTitle = projTitle;
            Date = date;
            Authors = authors;
            // The raw int is cast straight to the enum, and C# does not check it, so a number with
            // no matching member is stored unchanged.
            DocumentType = (DocumentTypeEnum)docType;
            CanEdit = canEdit;
            CanRemove = canRemove;
            StudyPlanId = studyPlanId;
            StudyModuleId = studyModuleId;
        }
    }
}
