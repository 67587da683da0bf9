using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;


namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for NewShapeToLibrary.xaml
    /// </summary>
    public partial class NewShapeToLibrary : Window
    {
        public List<string> Sets;
        public MainWindow Win;

        public NewShapeToLibrary(MainWindow main)
        {
            InitializeComponent();
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.Win = main;
            Sets = this.Win.Get_Visual_Template_Sets();
            Sets.Sort();
            this.cmbLibraries.ItemsSource = Sets;
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only the library name is required. An empty shape name is accepted, and the name
            // doubles as the label.
            if (this.cmbLibraries.Text.Length == 0)
            {
                MessageBox.Show("Cannot add the Shape. No Library name given.", "Library name missing", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                List<Template> list = new List<Template>();
                var tmp = new Template { name = this.txtName.Text };
                tmp.label = tmp.name;
                tmp.description = "";
                tmp.fields.function = "";
                tmp.fields.output_variable = "";
                tmp.fields.module = "";
                ((IDictionary<string, object>)tmp.fields)["class"] = "";
                tmp.type = "shape";
                tmp.category = "";

                list.Add(tmp);

                // Contains is an exact, case-sensitive match against the list sorted at
                // construction, so a name differing only in case starts a new library.
                if (!this.Sets.Contains(this.cmbLibraries.Text))
                {
                    //Create a new ListView containing newtemplate and save the new Template Set in a file
                    this.Win.Save_template_set(this.Win.Add_template_set(this.cmbLibraries.Text, list));
                }
                else //template set already exists
                {
                    this.Win.Add_to_template_set(this.Win.Get_visual_Template_Set_list(this.cmbLibraries.Text), tmp);
                }
            // Reached only when a library name was given; after the error message the dialog stays
            // open for correction.
            this.Close();
            }
        }
    }
}
