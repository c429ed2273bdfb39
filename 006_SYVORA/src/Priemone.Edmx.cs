/*
 * Holds one record's scalar values as plain get/set properties next to virtual navigation
 * properties that reach related objects. Its constructor sets every collection navigation property
 * to an empty set, while the single references Priemone and TopicTree stay null. No property
 * checks or syncs any other; for example, priemone_id and Priemone are set on their own.
 */
using System;
using System.Collections.Generic;

namespace SYVORA
{
	public class PriemonePart
	{
		/// <summary>
		/// Each of the six collections is a HashSet, so a new instance can take Add calls at once,
		/// and an item equal to one already present is not added again.
		/// </summary>
		public PriemonePart()
		{
			this.Comments = new HashSet<Comment>();
			this.TestQuestions = new HashSet<TestQuestion>();
			this.WorkflowHistories = new HashSet<WorkflowHistory>();
			this.workspaces = new HashSet<workspace>();
			this.PartsMedias = new HashSet<PartsMedia>();
			this.DocMedias = new HashSet<DocMedia>();
		}

		#region Primitive Properties
		public int ID
		{
			get;
			set;
		}
		public int grupe_ID
		{
			get;
			set;
		}
		public Guid part_code
		{
			get;
			set;
		}
		public string part_title
		{
			get;
			set;
		}
		/// <summary>
		/// The three nullable dates are null until set, and nothing here requires start_date to
		/// come before plan_finish_date or finish_date.
		/// </summary>
		public Nullable<System.DateTime> finish_date
		{
			get;
			set;
		}
		public Nullable<int> author_id
		{
			get;
			set;
		}
		public Nullable<decimal> version
		{
			get;
			set;
		}
		public int nr
		{
			get;
			set;
		}
		public string pastaba
		{
			get;
			set;
		}
		public Nullable<System.DateTime> plan_finish_date
		{
			get;
			set;
		}
		public Nullable<System.DateTime> start_date
		{
			get;
			set;
		}
		public Nullable<int> eiga_id
		{
			get;
			set;
		}
		public string description
		{
			get;
			set;
		}
		public Nullable<int> tipasID
		{
			get;
			set;
		}
		public Nullable<int> project_id
		{
			get;
			set;
		}
		public Nullable<int> apimtysTipasID
		{
			get;
			set;
		}
		/// <summary>
		/// apimtysNuo and apimtysIki are each nullable on their own, as are the later Nuo and Iki
		/// pairs; no code checks that one is below the other.
		/// </summary>
		public Nullable<int> apimtysNuo
		{
			get;
			set;
		}
		public Nullable<int> apimtysIki
		{
			get;
			set;
		}
		public Nullable<int> lenteliuNuo
		{
			get;
			set;
		}
		public Nullable<int> LenteliuIki
		{
			get;
			set;
		}
		public Nullable<int> pavNuo
		{
			get;
			set;
		}
		public Nullable<int> pavIki
		{
			get;
			set;
		}
		public Nullable<int> videoNuo
		{
			get;
			set;
		}
		public Nullable<int> videoIki
		{
			get;
			set;
		}
		public Nullable<int> audioNuo
		{
			get;
			set;
		}
		public Nullable<int> audioIki
		{
			get;
			set;
		}
		public Nullable<int> language_id
		{
			get;
			set;
		}
		/// <summary>
		/// finished has three states, null, true and false, unlike IsDeleted, ReadyToPublish and
		/// IsPublished, which start as false.
		/// </summary>
		public Nullable<bool> finished
		{
			get;
			set;
		}
		public Nullable<int> priemone_id
		{
			get;
			set;
		}
		public string keywords
		{
			get;
			set;
		}
		public bool IsDeleted
		{
			get;
			set;
		}
		public Nullable<int> LockedBy
		{
			get;
			set;
		}
		public string PastOwnerRole
		{
			get;
			set;
		}
		public string CurrentOwnerRole
		{
			get;
			set;
		}
		/// <summary>
		/// TopicTreeID is a separate value from the TopicTree reference, so setting one does not
		/// change the other.
		/// </summary>
		public Nullable<int> TopicTreeID
		{
			get;
			set;
		}
		public Nullable<int> OriginTopicID
		{
			get;
			set;
		}
		public string OriginTopicGuid
		{
			get;
			set;
		}
		public bool ReadyToPublish
		{
			get;
			set;
		}
		public bool IsPublished
		{
			get;
			set;
		}
		/// <summary>
		/// AuthorRightInt is not nullable and starts at 0 when not assigned.
		/// </summary>
		public int AuthorRightInt
		{
			get;
			set;
		}

		#endregion
		#region Navigation Properties
		public virtual ICollection<Comment> Comments
		{
			get;
			set;
		}
		/// <summary>
		/// Priemone and TopicTree are not created by the constructor, so they are null until
		/// something assigns them.
		/// </summary>
		public virtual Priemone Priemone
		{
			get;
			set;
		}
		public virtual TopicTree TopicTree
		{
			get;
			set;
		}
		public virtual ICollection<TestQuestion> TestQuestions
		{
			get;
			set;
		}
		public virtual ICollection<WorkflowHistory> WorkflowHistories
		{
			get;
			set;
		}
		public virtual ICollection<workspace> workspaces
		{
			get;
			set;
		}
		public virtual ICollection<PartsMedia> PartsMedias
		{
			get;
			set;
		}
		public virtual ICollection<DocMedia> DocMedias
		{
			get;
			set;
		}

		#endregion
	}
}
