// Stand-in for the Syncfusion WPF controls that the designer uses besides the diagram (property
// grid, docking manager, check list box, combo box, text box, licence registration, themes),
// which no package registry serves. Each control is its plain WPF counterpart; nothing is drawn
// beyond what that counterpart draws.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.PropertyGrid
{
    public enum UpdateSourceMode { Immediate }

    public interface ITypeEditor
    {
        void Attach(PropertyViewItem property, PropertyItem info);
        object Create(PropertyInfo propertyInfo);
        void Detach(PropertyViewItem property);
    }

    public class PropertyViewItem : Control { }

    public class PropertyItem
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public object Value { get; set; }
        public bool CanWrite { get; set; } = true;
    }

    public class PropertyCollection : ObservableCollection<PropertyItem> { }

    public class PropertyGridItem
    {
        public string PropertyName { get; set; }
        public string CategoryName { get; set; }
        public string Description { get; set; }
        public bool IsReadOnly { get; set; }
        public ITypeEditor Editor { get; set; }
    }

    public class CustomEditor
    {
        public bool HasPropertyType { get; set; }
        public Type PropertyType { get; set; }
        public ITypeEditor Editor { get; set; }
        public List<string> Properties { get; } = new List<string>();
    }

    public class CustomEditorCollection : ObservableCollection<CustomEditor> { }

    public class ValueChangedEventArgs : EventArgs { }

    public class PropertyGrid : Control
    {
        private object selectedObject;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public ObservableCollection<PropertyGridItem> Items { get; } = new ObservableCollection<PropertyGridItem>();
        public CustomEditorCollection CustomEditorCollection { get; set; } = new CustomEditorCollection();
        public PropertyCollection Properties { get; private set; } = new PropertyCollection();
        public PropertyItem SelectedPropertyItem { get; set; }
        public bool AutoGenerateItems { get; set; }
        public UpdateSourceMode UpdateSourceMode { get; set; }

        public object SelectedObject
        {
            get => selectedObject;
            set
            {
                selectedObject = value;
                Properties = new PropertyCollection();
                // Only dictionary entries become rows here; any other object gives an empty
                // Properties, while the Syncfusion grid lists an object's public properties.
                if (value is IDictionary<string, object> dict)
                    foreach (var kv in dict)
                        Properties.Add(new PropertyItem { Name = kv.Key, DisplayName = kv.Key, Value = kv.Value });
            }
        }

        /// <summary>
        /// This stub does nothing, whereas Syncfusion's RefreshPropertygrid redraws the grid.
        /// </summary>
        public void RefreshPropertygrid() { }
    }
}

namespace Syncfusion.Windows.Tools.Controls
{
    public enum DockSide { Top }

    public class ComboBoxAdv : ComboBox { }

    public class ItemCheckedEventArgs : EventArgs { }

    public class CheckListBox : ListBox
    {
        public event EventHandler<ItemCheckedEventArgs> ItemChecked;

        public CheckListBox()
        {
            SelectionMode = SelectionMode.Multiple;
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            ItemChecked?.Invoke(this, new ItemCheckedEventArgs());
        }
    }

    /// <summary>
    /// This stub only stacks its children and keeps the attached values, while Syncfusion's
    /// DockingManager docks its children as panes.
    /// </summary>
    public class DockingManager : StackPanel
    {
        public static readonly DependencyProperty DockingManagerProperty = DependencyProperty.RegisterAttached("DockingManager", typeof(DockingManager), typeof(DockingManager));
        public static readonly DependencyProperty SideInDockedModeProperty = DependencyProperty.RegisterAttached("SideInDockedMode", typeof(DockSide), typeof(DockingManager));
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.RegisterAttached("Header", typeof(object), typeof(DockingManager));

        public static void SetDockingManager(UIElement element, DockingManager value) => element.SetValue(DockingManagerProperty, value);
        public static void SetSideInDockedMode(UIElement element, DockSide value) => element.SetValue(SideInDockedModeProperty, value);
        public static void SetHeader(UIElement element, object value) => element.SetValue(HeaderProperty, value);
        public static object GetHeader(UIElement element) => element.GetValue(HeaderProperty);
    }
}

namespace Syncfusion.Windows.Controls.Input
{
    public class SfTextBoxExt : TextBox { }
}

namespace Syncfusion.SfSkinManager
{
    public class Theme { }
}

namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>
        /// The key is thrown away here, while Syncfusion registers it.
        /// </summary>
        public static void RegisterLicense(string licenseKey) { }
    }
}
