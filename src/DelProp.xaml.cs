/*
 * Deletes the properties picked in the list box from the diagram's selected shape after a Yes/No
 * prompt; every path, including cancel, closes the window.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Diagram;

namespace BPMN_RPA_Studio
{
    public partial class DelProp
    {
        public DelProp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be assigned before the delete button is clicked, since the handler reads the
        /// selected shape from it.
        /// </summary>
        public Diagram dg;

        public Diagram.StepShape shape;

        private void Del_prop_cancel_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Del_prop_OnClick(object sender, RoutedEventArgs e)
        {
            var s = dg.Get_selected_shape();
            if (s != null)
            {
                if (PropListBox.SelectedItems.Count > 0)
                {
                    if (MessageBox.Show(@"Are you sure you want to delete the selected properties from the selected shape?", @"Delete properties",
                               MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        Close();
                        return;
                    }

                    var d = s.step;
                    // Each selected item is used as a string key into the shape's step; a null
                    // step removes nothing.
                    foreach (string prop in PropListBox.SelectedItems)
                    {
                        d?.Remove(prop);
                    }


                    // Toggling IsSelected leaves the shape selected after passing it through a
                    // deselected state.
                    s.IsSelected = false;
                    s.IsSelected = true;
                }
            }

            Close();
        }
    }
}
