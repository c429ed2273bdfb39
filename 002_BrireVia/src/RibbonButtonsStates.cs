/*
 * Holds enabled flags for ribbon groups and buttons, stored as bool dependency properties on a
 * single object. Each flag is a pair: a static readonly DependencyProperty registered with
 * RibbonButtonsStates as its owner and a default of false, and a CLR wrapper that only forwards to
 * GetValue and SetValue. Because every default is false, each group and button reads as disabled
 * until some code sets its flag to true. Bindings to these properties are notified whenever a
 * value changes. No flag reads or sets another one in this class.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace BrireVia
{
    /// <summary>
    /// Deriving from FrameworkElement supplies the DependencyObject storage behind GetValue and
    /// SetValue. The implicit parameterless constructor also lets an instance be declared in XAML.
    /// </summary>
    public class RibbonButtonsStates : FrameworkElement
    {
        #region Project/ProjectMenu/ProjectInfoMenu/ProjectInfoButtons

        /// <summary>
        /// The wrapper adds nothing beyond the dependency property call. WPF bindings and styles
        /// write through SetValue directly, so any extra logic placed in this setter would not run
        /// for those writes.
        /// </summary>
        public bool Project_ProjectInfoGroup_IsEnabled
        {
            get { return (bool)GetValue(Project_ProjectInfoGroup_IsEnabledProperty); }
            set
            {
                SetValue(Project_ProjectInfoGroup_IsEnabledProperty, value);
            }
        }

        /// <summary>
        /// The registered name string must match the wrapper name exactly, because bindings and
        /// XAML resolve the property by that name. The PropertyMetadata default of false is what
        /// any reader gets before the first set.
        /// </summary>
        public static readonly DependencyProperty Project_ProjectInfoGroup_IsEnabledProperty =
            DependencyProperty.Register("Project_ProjectInfoGroup_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));
      
        #endregion


        #region Project/ProjectMenu/MemberMenu/MemberButtons

        /// <summary>
        /// Group-level flag for the members area. It is independent of the edit and delete button
        /// flags below: setting it to true does not enable those buttons, which keep their own
        /// false default until set.
        /// </summary>
        public bool Project_MembersGroup_IsEnabled
        {
            get { return (bool)GetValue(Project_MembersGroup_IsEnabledProperty); }
            set
            {
                SetValue(Project_MembersGroup_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_MembersGroup_IsEnabledProperty =
            DependencyProperty.Register("Project_MembersGroup_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));


        /// <summary>
        /// Stored separately from Project_MembersDeleteBtn_IsEnabled. Code that should enable both
        /// edit and delete has to set each flag itself.
        /// </summary>
        public bool Project_MembersEditBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_MembersEditBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_MembersEditBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_MembersEditBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_MembersEditBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        public bool Project_MembersDeleteBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_MembersDeleteBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_MembersDeleteBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_MembersDeleteBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_MembersDeleteBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));


        #endregion


        #region Project/ProjectMenu/LearningParts/LearningPartsButtons 

        /// <summary>
        /// The learning parts group flag and the button flags that follow are not linked here.
        /// Enabling the group leaves every button flag at whatever value it last had.
        /// </summary>
        public bool Project_LearningPartsGroup_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsGroup_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsGroup_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsGroup_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsGroup_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        /// <summary>
        /// The group-level edit and delete flags are distinct from the LP-level and part-level edit
        /// and delete flags further down. Each one has its own registration and its own default of
        /// false.
        /// </summary>
        public bool Project_LearningPartsEditGroupBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsEditGroupBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsEditGroupBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsEditGroupBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsEditGroupBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        public bool Project_LearningPartsDeleteGroupBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsDeleteGroupBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsDeleteGroupBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsDeleteGroupBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsDeleteGroupBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        /// <summary>
        /// The AddLP, EditLP and DeleteLP flags keep the LP spelling in both the wrapper and the
        /// registered string, so a binding path must use that exact form to resolve.
        /// </summary>
        public bool Project_LearningPartsAddLPBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsAddLPBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsAddLPBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsAddLPBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsAddLPBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        public bool Project_LearningPartsEditLPBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsEditLPBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsEditLPBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsEditLPBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsEditLPBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        public bool Project_LearningPartsDeleteLPBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsDeleteLPBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsDeleteLPBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsDeleteLPBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsDeleteLPBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        /// <summary>
        /// The part-level add, edit and delete flags follow the same wrapper-plus-registration
        /// pattern as the LP flags above, with their own names.
        /// </summary>
        public bool Project_LearningPartsAddPartBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsAddPartBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsAddPartBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsAddPartBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsAddPartBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        public bool Project_LearningPartsEditPartBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsEditPartBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsEditPartBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsEditPartBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsEditPartBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));
   
        public bool Project_LearningPartsDeletePartBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsDeletePartBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsDeletePartBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsDeletePartBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsDeletePartBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        /// <summary>
        /// Single flag for the statistic button. Like every other flag here, it stays false until
        /// assigned.
        /// </summary>
        public bool Project_LearningPartsStatisticBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsStatisticBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsStatisticBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsStatisticBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsStatisticBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        /// <summary>
        /// Flag for the wizard button. Its value is independent of the group flag above it.
        /// </summary>
        public bool Project_LearningPartsWizardBtn_IsEnabled
        {
            get { return (bool)GetValue(Project_LearningPartsWizardBtn_IsEnabledProperty); }
            set
            {
                SetValue(Project_LearningPartsWizardBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_LearningPartsWizardBtn_IsEnabledProperty =
            DependencyProperty.Register("Project_LearningPartsWizardBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));
      
        
        #endregion


        #region Project/ProjectMenu/ProjectPlanMenu/ProjectPlanButtons 

        /// <summary>
        /// Only a group-level flag is declared for the project plan area. No per-button flags for
        /// it exist in this class.
        /// </summary>
        public bool Project_ProjectPlanGroup_IsEnabled
        {
            get { return (bool)GetValue(Project_ProjectPlanGroup_IsEnabledProperty); }
            set
            {
                SetValue(Project_ProjectPlanGroup_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Project_ProjectPlanGroup_IsEnabledProperty =
            DependencyProperty.Register("Project_ProjectPlanGroup_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));
      
        #endregion
  


        #region Settings/Users

        /// <summary>
        /// The group flag for Settings users is kept apart from
        /// Settings_UsersAddDeleteBtn_IsEnabled near the end of the class. Those two have to be set
        /// separately.
        /// </summary>
        public bool Settings_UsersGroup_IsEnabled
        {
            get { return (bool)GetValue(Settings_UsersGroup_IsEnabledProperty); }
            set
            {
                SetValue(Settings_UsersGroup_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Settings_UsersGroup_IsEnabledProperty =
            DependencyProperty.Register("Settings_UsersGroup_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));

        #endregion

        #region Settins/Groups
        
        /// <summary>
        /// The double s in Settings_GroupssGroup_IsEnabled is part of both the wrapper and the
        /// registered name. A binding path must use that exact spelling, or it will not resolve.
        /// </summary>
        public bool Settings_GroupssGroup_IsEnabled
        {
            get { return (bool)GetValue(Settings_GroupssGroup_IsEnabledProperty); }
            set
            {
                SetValue(Settings_GroupssGroup_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Settings_GroupssGroup_IsEnabledProperty =
            DependencyProperty.Register("Settings_GroupssGroup_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));



  
        #endregion


        /// <summary>
        /// Sits outside the region blocks but is registered on the same owner type as the others.
        /// One flag covers both adding and deleting groups.
        /// </summary>
        public bool Settings_GroupsAddDeleteBtn_IsEnabled
        {
            get { return (bool)GetValue(Settings_GroupsAddDeleteBtn_IsEnabledProperty); }
            set
            {
                SetValue(Settings_GroupsAddDeleteBtn_IsEnabledProperty, value);
            }
        }

        public static readonly DependencyProperty Settings_GroupsAddDeleteBtn_IsEnabledProperty =
            DependencyProperty.Register("Settings_GroupsAddDeleteBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));



        /// <summary>
        /// As with groups, one flag covers both the add and the delete action for users.
        /// </summary>
        public bool Settings_UsersAddDeleteBtn_IsEnabled
        {
            get { return (bool)GetValue(Settings_UsersAddDeleteBtn_IsEnabledProperty); }
            set
            {
                SetValue(Settings_UsersAddDeleteBtn_IsEnabledProperty, value);
            }
        }

        /// <summary>
        /// To add a flag, copy a wrapper-and-field pair and keep typeof(RibbonButtonsStates) as the
        /// owner. Registering the same name twice for this owner makes DependencyProperty.Register
        /// throw an ArgumentException when the type is initialized.
        /// </summary>
        public static readonly DependencyProperty Settings_UsersAddDeleteBtn_IsEnabledProperty =
            DependencyProperty.Register("Settings_UsersAddDeleteBtn_IsEnabled", typeof(bool), typeof(RibbonButtonsStates), new PropertyMetadata(false));








    }
}
