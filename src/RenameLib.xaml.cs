/*
 * Dialog that asks for a new name; callers read NewName after it closes.
 */
using System.Windows;

namespace BPMN_RPA_Studio
{
    public partial class RenameLib : Window
    {
        #region Init
        /// <summary>
        /// Set only by OK, so it stays null if the window is cancelled or closed another way.
        /// </summary>
        public string NewName;

        public RenameLib()
        {
            InitializeComponent();

        }

        #endregion

        #region Events
        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            NewName = txtName.Text;
            Close();
        }
        #endregion

    }
}
