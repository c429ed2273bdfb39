/*
 * Holds one record of an id, a number, a full name and a roles text, each stored and returned
 * unchanged with no checks or change notification.
 */
namespace BrireVia.ViewControls.SubViews.Settings
{
    public class UserRoleItem
    {
        private int _id;
        private int _nr;
        private string _fullName;
        /// <summary>
        /// Roles are held as one string, and this class never splits or parses it.
        /// </summary>
        private string _rolesString;
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        public int Nr
        {
            get { return _nr; }
            set { _nr = value; }
        }
        public string FullName
        {
            get { return _fullName; }
            set { _fullName = value; }
        }
        public string RolesString
        {
            get { return _rolesString; }
            set { _rolesString = value; }
        }
    }
}
