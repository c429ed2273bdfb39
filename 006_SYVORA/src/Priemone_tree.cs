/*
 * Joins one Priemone to one KL_ThemesTree through book_ID and tree_ID, and both references stay
 * null until assigned.
 */
namespace SYVORA
{
	public class Priemone_tree
	{
		#region Primitive Properties
		public int ID
		{
			get;
			set;
		}
		public int book_ID
		{
			get;
			set;
		}
		public int tree_ID
		{
			get;
			set;
		}

		#endregion
		#region Navigation Properties
		public virtual KL_ThemesTree KL_ThemesTree
		{
			get;
			set;
		}
		public virtual Priemone Priemone
		{
			get;
			set;
		}

		#endregion
	}
}
