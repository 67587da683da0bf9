/*
 * Dialog that asks for a property name and value; OK stores the value as typed and the name in
 * lower case, while Cancel leaves both fields null for the caller to check after closing.
 */
using System.Windows;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for PropChange.xaml
    /// </summary>
    public partial class PropChange : Window
    {
        public string newname;
        public string newvalue;
        public Syncfusion.Windows.PropertyGrid.PropertyGrid propgrid;

        public PropChange()
        {
            InitializeComponent();
        }

        private void BtnPropCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnPropOK_Click(object sender, RoutedEventArgs e)
        {
            this.newvalue = this.txtPropValue.Text;
            this.newname = this.txtPropName.Text.ToLower();
            this.Close();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.txtPropName.Focus();
        }

    }
}
