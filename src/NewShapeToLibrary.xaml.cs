/*
 * Adds a blank shape template, named from txtName, to a template library picked or typed in
 * cmbLibraries. The constructor loads and sorts the library names from the main window, and OK
 * uses them to decide whether the library exists. A new library gets its own ListView, docked in
 * the main window's Templates docking manager and wired to the main window's mouse, drag-and-drop,
 * focus and context-menu handlers. An existing library has the template appended to its list.
 * Either way, the library's items are serialized to JSON and written to a .tpl file under
 * Installpath\TemplateSets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;
using Syncfusion.Windows.Tools.Controls;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for NewShapeToLibrary.xaml
    /// </summary>
    public partial class NewShapeToLibrary : Window
    {
        /// <summary>
        /// Sorted library names from the main window, used both as the combo box source and for the
        /// case-insensitive lookup and existence check on OK.
        /// </summary>
        public List<string> Sets;
        public MainWindow Win;
        // The library name becomes a WPF element name, which starts with a letter or an
        // underscore and holds only letters, digits and underscores.
        public static readonly Regex LibraryName = new Regex(@"^[\p{L}_][\p{L}\p{Nd}_ ]*$");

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
            if (this.cmbLibraries.Text.Length == 0)
            {
                MessageBox.Show("Cannot add the Shape. No Library name given.", "Library name missing", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else if (!LibraryName.IsMatch(this.cmbLibraries.Text))
            {
                MessageBox.Show("Cannot add the Shape. A Library name starts with a letter and holds only letters, digits, spaces and underscores.", "Library name not valid", MessageBoxButton.OK, MessageBoxImage.Error);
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

                // A name that differs from a library only in case names that library, since both
                // map to the same file.
                this.cmbLibraries.Text = this.Sets.Find(set => string.Equals(set, this.cmbLibraries.Text, StringComparison.OrdinalIgnoreCase)) ?? this.cmbLibraries.Text;
                // Contains is case-sensitive, but the lookup just above has already replaced a
                // case variant with the stored name, so "invoices" finds "Invoices".
                if (!this.Sets.Contains(this.cmbLibraries.Text))
                {
                    //Create a new ListView containing newtemplate
                    ListView lst = new ListView();
                    lst.ItemsSource = list;

                    //Add it to the Templates
                    this.Win.Templates.Children.Add(lst);
                    DockingManager.SetDockingManager(lst, this.Win.Templates);
                    DockingManager.SetSideInDockedMode(lst, Syncfusion.Windows.Tools.Controls.DockSide.Top);
                    DockingManager.SetHeader(lst, this.cmbLibraries.Text);
                    // A WPF element name cannot hold spaces, so they become underscores here and
                    // are turned back into spaces when the file name is built, e.g. "my lib" gives
                    // Name "my_lib" and a file built from "my lib".
                    lst.Name = this.cmbLibraries.Text.Replace(" ", "_");

                    //Add MouseEvents to new List
                    lst.MouseMove += this.Win.TemplateList_MouseMove;
                    lst.MouseDown += this.Win.TemplateList_MouseDown;
                    lst.GotFocus += this.Win.Lv_GotFocus;

                    //Add doubleclick Event
                    lst.MouseDoubleClick += this.Win.Template_list_MouseDoubleClick;

                    //Add Context Menu
                    lst.ContextMenu = this.Win.TemplateContextMenu();

                    //Add Drag&Drop Events
                    lst.AllowDrop = true;
                    lst.DragOver += this.Win.Lv_DragOver;
                    lst.Drop += this.Win.Lv_Drop;
                    lst.DragLeave += this.Win.Lv_DragLeave;

                    //Save the new Template Set in a file
                    string jsonnew = JsonConvert.SerializeObject(lst.Items);
                    Save(this.Win.Installpath + "\\TemplateSets\\" + Extensions.FirstCharToUpper(lst.Name.Replace("_", " ")) + ".tpl", jsonnew);
                }
                else //template set already exists
                {
                    ListView lv = this.Win.Get_visual_Template_Set_list(this.cmbLibraries.Text);
                    List<Template> templatelist = new List<Template>();
                    // The items come from a bound ItemsSource and cannot be added to directly, so
                    // they are copied into a new list with the template appended.
                    foreach (Template item in lv.Items)
                    {
                        templatelist.Add(item);
                    }
                    templatelist.Add(tmp);
                    // Clearing the source before assigning the rebuilt list makes the view show
                    // the new template, since a plain List raises no change notifications.
                    lv.ItemsSource = null;
                    lv.ItemsSource = templatelist;

                    //Save Template Set
                    string jsonnew = JsonConvert.SerializeObject(lv.Items);
                    Save(this.Win.Installpath + "\\TemplateSets\\" + Extensions.FirstCharToUpper(lv.Name.Replace("_", " ")) + ".tpl", jsonnew);
                }
            // Only reached after a valid library name, so on a validation error the dialog stays
            // open for correction; it also closes when the save failed.
            this.Close();
            }
        }

        /// <summary>
        /// Reports a write failure in a message box and does not rethrow, so the caller carries on
        /// and closes the dialog.
        /// </summary>
        private void Save(string file, string json)
        {
            try
            {
                File.WriteAllText(file, json);
            }
            catch (Exception ex)
            {
                MessageBox.Show("The Library was not saved: " + ex.Message, "Library not saved", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
