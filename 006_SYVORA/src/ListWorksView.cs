/*
 * Flat record for one work item, a part, carrying fields from its project, group, author, language
 * and amount settings. Many columns are nullable, so consumers must read a null as absent rather
 * than as zero or false. Non-nullable ones such as TypeId, PriemoneId, ProjectId and GroupId
 * always hold a value and are zero when unset.
 */
namespace SYVORA
{
    using System;
    
    public class ListWorksView
    {
        /// <summary>
        /// Id is nullable here, though most ids in this record are plain ints.
        /// </summary>
        public Nullable<int> Id { get; set; }
        public int TypeId { get; set; }
        public int PriemoneId { get; set; }
        /// <summary>
        /// PartCode is a Guid, a second identifier apart from the integer Id.
        /// </summary>
        public System.Guid PartCode { get; set; }
        public string PartTitle { get; set; }
        public Nullable<System.DateTime> FinishDate { get; set; }
        public Nullable<int> AuthorId { get; set; }
        public string AuthorName { get; set; }
        public string PastOwnerRole { get; set; }
        public string CurrentOwnerRole { get; set; }
        public Nullable<decimal> Version { get; set; }
        public int Nr { get; set; }
        public string Note { get; set; }
        public Nullable<System.DateTime> PlanFinishDate { get; set; }
        public Nullable<System.DateTime> StartDate { get; set; }
        public Nullable<int> ProgressionId { get; set; }
        public string Keywords { get; set; }
        public int SequenceNr { get; set; }
        public string ProjectTitle { get; set; }
        public int GroupId { get; set; }
        public string Description { get; set; }
        public int ProjectId { get; set; }
        /// <summary>
        /// The From and To pairs for amount, tables, photos, videos and audios are each nullable,
        /// so either end of a pair can be missing on its own.
        /// </summary>
        public Nullable<int> AmountTypeId { get; set; }
        public Nullable<int> AmountTo { get; set; }
        public Nullable<int> AmountFrom { get; set; }
        public Nullable<int> TablesFrom { get; set; }
        public Nullable<int> TablesTo { get; set; }
        public Nullable<int> PhotosFrom { get; set; }
        public Nullable<int> PhotosTo { get; set; }
        public Nullable<int> VideosFrom { get; set; }
        public Nullable<int> VideosTo { get; set; }
        public Nullable<int> AudiosFrom { get; set; }
        public Nullable<int> AudiosTo { get; set; }
        public Nullable<int> LanguageId { get; set; }
        /// <summary>
        /// IsFinished is a nullable bool with three states: true, false or unknown.
        /// </summary>
        public Nullable<bool> IsFinished { get; set; }
        public string ImpementationName { get; set; }
        public string OriginTopicGuid { get; set; }
        public Nullable<int> LockedById { get; set; }
        public string AmountTitle { get; set; }
        public Nullable<int> ActualAmont { get; set; }
        public Nullable<int> Progress { get; set; }
        public string GroupTitle { get; set; }
        /// <summary>
        /// ReadyToPublish and IsPublished are plain bools and are false when unset.
        /// </summary>
        public bool ReadyToPublish { get; set; }
        public bool IsPublished { get; set; }
    }
}
