/*
 * Stores one project's fields, its related j_project_users and PriemoneGroups collections, and a
 * User reference that sits next to the separate int Owner value.
 */
using System;
using System.Collections.Generic;

namespace SYVORA
{
	public class Project
	{
		/// <summary>
		/// Both collections start as empty HashSets so items can be added at once, while User stays
		/// null until assigned.
		/// </summary>
		public Project()
		{
			this.j_project_users = new HashSet<j_project_users>();
			this.PriemoneGroups = new HashSet<PriemoneGroup>();
		}
	
		#region Primitive Properties
	
		public int ID
		{
			get;
			set;
		}
		public string Title
		{
			get;
			set;
		}
		public string Description
		{
			get;
			set;
		}
		public bool finished
		{
			get;
			set;
		}
		public Nullable<System.DateTime> finish_date
		{
			get;
			set;
		}
		/// <summary>
		/// start_date is not nullable, so a project that is never given a date keeps
		/// DateTime.MinValue.
		/// </summary>
		public System.DateTime start_date
		{
			get;
			set;
		}
		public string keywords
		{
			get;
			set;
		}
		public Nullable<System.DateTime> plan_finish_date
		{
			get;
			set;
		}
		public int Owner
		{
			get;
			set;
		}

		#endregion
		#region Navigation Properties
	
		public virtual ICollection<j_project_users> j_project_users
		{
			get;
			set;
		}
		public virtual ICollection<PriemoneGroup> PriemoneGroups
		{
			get;
			set;
		}
		public virtual User User
		{
			get;
			set;
		}

		#endregion
	}
}
