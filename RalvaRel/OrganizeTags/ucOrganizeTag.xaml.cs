/*
 * User control that shows one organize tag as a labelled element, with a menu and delete action
 * only for custom tags. When its DataContext changes it derives Header either from the tag's
 * variable with braces removed or, for known default date and time variables, from a localized
 * name. MenuVisible, DeleteVisible and Header raise PropertyChanged for binding. Deleting a custom
 * tag raises DeletionEvent with that tag, and what happens next is up to the subscriber.
 */
using BrateNix;
using RalvaRel.Dialogs;
using System;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalvaRel.OrganizeTags
{
    /// <summary>
    /// Interaction logic for ucOrganizeTag.xaml
    /// </summary>
    public partial class ucOrganizeTag : UserControl, INotifyPropertyChanged
    {
        #region Delegates/Events

        /// <summary>
        /// Hands the custom tag chosen for deletion to the subscriber along with this control as
        /// sender.
        /// </summary>
        public delegate void DeletionEventHandler(object sender, CustomOrganizeTag organizeTag);

        public event DeletionEventHandler DeletionEvent;

        #endregion Delegates/Events

        #region Members/Accessors

        /// <summary>
        /// In this code it is only ever set to true, and only for custom tags.
        /// </summary>
        private bool m_MenuVisible;

        public bool MenuVisible
        {
            get { return m_MenuVisible; }
            set
            {
                if (value != m_MenuVisible)
                {
                    m_MenuVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool m_DeleteVisible;

        public bool DeleteVisible
        {
            get { return m_DeleteVisible; }
            set
            {
                if (value != m_DeleteVisible)
                {
                    m_DeleteVisible = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private string m_Header;

        public string Header
        {
            get { return m_Header; }
            set
            {
                if (value != m_Header)
                {
                    m_Header = value;
                    NotifyPropertyChanged();
                }
            }
        }

        #endregion Members/Accessors

        #region ctor

        /// <summary>
        /// The handler is attached before any DataContext is set, so every later assignment,
        /// including the one in the other constructor, derives the header.
        /// </summary>
        public ucOrganizeTag()
        {
            InitializeComponent();

            DataContextChanged += OrganizeTag_DataContextChanged;
        }

        /// <summary>
        /// Setting DataContext here runs OrganizeTag_DataContextChanged straight away, so Header is
        /// ready once construction ends.
        /// </summary>
        public ucOrganizeTag(IOrganizeTag organizeTag) : this()
        {
            DataContext = organizeTag;
        }

        #endregion ctor

        #region Event-Handlers

        private void OrganizeTag_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Custom tags enable the menu and delete option and show their variable without
            // braces, e.g. "{Artist}" becomes "Artist"; TrimStart and TrimEnd remove every leading
            // '{' and trailing '}', so "{{x}}" also becomes "x".
            if (DataContext != null && DataContext is CustomOrganizeTag)
            {
                DeleteVisible = MenuVisible = true;
                Header = (DataContext as IOrganizeTag).Variable.TrimStart('{').TrimEnd('}');
            }

            // A default tag's variable is compared with each known date and time variable from the
            // settings in turn; the first match sets the localized header and returns.
            if (DataContext != null && DataContext is DefaultOrganizeTag)
            {
                var input = (DataContext as IOrganizeTag).Variable;

                if (input == SettingProvider.Instance.VAR_YEAR4)
                {
                    Header = Localization.Hedge.OrganizeElementYear4;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_YEAR2)
                {
                    Header = Localization.Hedge.OrganizeElementYear2;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_MONTH)
                {
                    Header = Localization.Hedge.OrganizeElementMonth;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_DAY)
                {
                    Header = Localization.Hedge.OrganizeElementDay;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_HOUR)
                {
                    Header = Localization.Hedge.OrganizeElementHour;
                    return;
                }
                
                if (input == SettingProvider.Instance.VAR_MINUTE)
                {
                    Header = Localization.Hedge.OrganizeElementMinute;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_SECOND)
                {
                    Header = Localization.Hedge.OrganizeElementSecond;
                    return;
                }

                // The file-based variables are checked separately from the plain date and time
                // ones and get their own localized names.
                if (input == SettingProvider.Instance.VAR_FILE_YEAR4)
                {
                    Header = Localization.Hedge.OrganizeElementFileYear4;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_FILE_YEAR2)
                {
                    Header = Localization.Hedge.OrganizeElementFileYear2;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_FILE_MONTH)
                {
                    Header = Localization.Hedge.OrganizeElementFileMonth;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_FILE_DAY)
                {
                    Header = Localization.Hedge.OrganizeElementFileDay;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_FILE_HOUR)
                {
                    Header = Localization.Hedge.OrganizeElementFileHour;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_FILE_MINUTE)
                {
                    Header = Localization.Hedge.OrganizeElementFileMinute;
                    return;
                }

                if (input == SettingProvider.Instance.VAR_FILE_SECOND)
                {
                    Header = Localization.Hedge.OrganizeElementFileSecond;
                    return;
                }


                // A default tag matching none of the known variables falls back to its variable
                // with the braces removed.
                Header = (DataContext as IOrganizeTag).Variable.TrimStart('{').TrimEnd('}');
            }
        }

        /// <summary>
        /// Only custom tags raise DeletionEvent; for any other DataContext the click does nothing.
        /// </summary>
        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext != null && DataContext is CustomOrganizeTag)
                DeletionEvent?.Invoke(this, DataContext as CustomOrganizeTag);
        }

        /// <summary>
        /// Marks mouse moves over the menu handled so they stop routing up to parent elements.
        /// </summary>
        private void Menu_MouseMove(object sender, MouseEventArgs e)
        {
            e.Handled = true;
        }

        #endregion Event-Handlers

        #region Functions/Methods

        /// <summary>
        /// Returns the raw variable with its braces, or null when there is no DataContext.
        /// </summary>
        public override string ToString()
        {
            if (DataContext == null)
                return null;
            return (DataContext as IOrganizeTag).Variable;
        }
        #endregion Functions/Methods

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
