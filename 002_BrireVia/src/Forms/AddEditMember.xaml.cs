using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SYVORA;

namespace BrireVia.Forms
{
    /// <summary>
    /// Interaction logic for AddEditMember.xaml: picks the user of a project membership and its
    /// roles. The roles are bound to the given membership; the user is written to it on save.
    /// </summary>
    public partial class AddEditMember
    {
        private readonly j_project_users _member;
        private bool _needToSave;

        public AddEditMember(ref j_project_users member, ref List<User> users, bool isEdit)
        {
            InitializeComponent();
            _member = member;
            Title = isEdit ? "Keisti projekto dalyvį" : "Naujas projekto dalyvis";
            usersComboBox.ItemsSource = users;
            if (null != _member.User)
                usersComboBox.SelectedItem = users.FirstOrDefault(t => t.ID == _member.User.ID);
            mainGrid.DataContext = _member;
        }

        public bool NeedToSave => _needToSave;

        private void saveBtn_Click(object sender, RoutedEventArgs e)
        {
            var user = usersComboBox.SelectedItem as User;
            if (null == user)
            {
                MessageBox.Show("Pasirinkite dalyvį", "Klaida", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            _member.User = user;
            _member.User_ID = user.ID;
            _needToSave = true;
            Close();
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            _needToSave = false;
            Close();
        }
    }
}
