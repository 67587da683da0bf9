/*
 * Collects a property name and value from the user and writes the pair into the step data of the
 * diagram's selected shape. The caller must set ActiveDiagram and propgrid before the add button
 * is clicked. When either field is empty, the name is reserved, or an overwrite is declined, the
 * dialog stays open. On success the grid is cleared, the shape's selection is switched off and on
 * again, and the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.PropertyGrid;
using Control = System.Windows.Controls.Control;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for AddProp.xaml
    /// </summary>
    public partial class AddProp : Window
    {
        public Diagram ActiveDiagram;
        public PropertyGrid propgrid;
        /// <summary>
        /// Adds name and value of property to selected shape in diagram.
        /// </summary>
        ///
        public AddProp()
        {
            InitializeComponent();
        }
        private void Btn_prop_add_OnClick(object sender, RoutedEventArgs e)
        {
            // The message starts as a prefix and gains a part for each empty field, so two empty
            // fields yield "Missing value for property name and property value."
            String messagestring = "Missing value for ", caption = "Missing value";
            if (PropName.Text.Length == 0)
            {
                messagestring = messagestring + "property name";
            }
            else
            {
                // The name is lowercased before the existence check and before it is stored, so
                // "Color" and "color" refer to the same key.
                PropName.Text = PropName.Text.ToLower();
            }
            if (PropValue.Text.Length == 0)
            {
                // The " and " joiner is added only when the name was reported missing as well.
                if (messagestring.Contains("property name"))
                {
                    messagestring = messagestring + " and ";
                }
                messagestring = messagestring + "property value";
            }
            messagestring = messagestring + ".";
            if (PropName.Text.Length == 0 || PropValue.Text.Length == 0)
            {
                MessageBox.Show(messagestring,caption,MessageBoxButton.OK,MessageBoxImage.Error);
            }
            else
            {
                var shape = ActiveDiagram.Get_selected_shape();
                if (ActiveDiagram.PropertyExist(shape.step, PropName.Text))
                {
                    if (System.Windows.MessageBox.Show($"The property {PropName.Text} already exists. Overwrite the existing value of this property with '{PropValue.Text}'?", caption, MessageBoxButton.YesNo,  MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                // "type" and "id" are refused in any casing; only the name box is cleared, so the
                // user can type another name.
                if (PropName.Text.ToLower() == "type" || PropName.Text.ToLower() == "id")
                {
                    MessageBox.Show("'" + PropName.Text + "' is a reserved keyword. Please use another attribute name.",
                        "Reserved keyword",MessageBoxButton.OK, MessageBoxImage.Error);
                    PropName.Text = "";
                }
                else
                {
                    // Indexer assignment adds the key or replaces the value already stored under
                    // it.
                    shape.step[PropName.Text] = PropValue.Text;
                    // Clearing the grid and toggling IsSelected off and on again raises a fresh
                    // selection change for the shape.
                    propgrid.SelectedObject = null;
                    shape.IsSelected = false;
                    shape.IsSelected = true;
                    this.Close();

                }
            }
        }
        private void Btn_prop_cancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
