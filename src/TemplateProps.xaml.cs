/*
 * A dialog adds and removes entries of a template's property dictionary shown in a Syncfusion
 * PropertyGrid. Before each change GetDict rebuilds a fresh dictionary from the grid, which then
 * goes with the grid to Workspace.Step_to_propgrid, and OK leaves the edited dictionary in
 * newprops for the caller. TreeNode turns a nested dictionary of variable values, whose entries
 * may be JSON text, dictionaries or ArrayLists, into a name and value tree. BuildTree and
 * add_tree_nodes call each other recursively, the two Jobject converters turn parsed JSON into
 * dictionaries, and a static list stops a dictionary from being expanded twice.
 */
using Syncfusion.SfSkinManager;
using Syncfusion.Windows.PropertyGrid;
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for TemplateProps.xaml
    /// </summary>
    public partial class TemplateProps : Window
    {
        /// <summary>
        /// Must be set before Add or Remove is clicked, as both handlers call into it without a
        /// check.
        /// </summary>
        public Diagram Workspace;
        /// <summary>
        /// Stays null unless OK is clicked while the grid's Properties differs, under !=, from
        /// oldprops; Cancel or closing the window also leaves it null.
        /// </summary>
        public Dictionary<string, object> newprops;
        public PropertyCollection oldprops;
        public PropertyGrid propgrid;
        public Theme theme;
        /// <summary>
        /// Keys that can be neither added nor removed; List.Contains is case-sensitive, so "Name"
        /// passes while "name" is refused.
        /// </summary>
        private List<string> reserved = new List<string> { "name", "id", "category", "shape_description", "icon", "label", "type" };
        public TemplateProps()
        {
            InitializeComponent();
            this.oldprops = PropGridTemplate.Properties;
            PropGridTemplate.UpdateSourceMode = UpdateSourceMode.Immediate;
        }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            PropChange PC = new PropChange();
            // Requires SelectedObject to be a Dictionary<string, object> holding a "name" key, and
            // this line is outside the try, so any other selection throws out of the handler.
            PC.Title = string.Format("Add property to {0}", (PropGridTemplate.SelectedObject as Dictionary<string, object>)["name"]);
            PC.ShowDialog();
            try
            {
                // Goes on when either field is non-empty, so a value typed with a blank name is
                // stored under the empty key.
                if (PC.newname.Length > 0 || PC.newvalue.Length > 0)
                {
                    if (reserved.Contains(PC.newname))
                    {
                        MessageBox.Show("'" + PC.newname + "' is a reserved property. You cannot add a property with the same name as one of the reserved properties.", "Reserved Property", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    var dict = GetDict();
                    // IsStart and type get defaults when the grid lacks them, so the dictionary
                    // handed on below holds both keys.
                    if (!dict.ContainsKey("IsStart")) dict.Add("IsStart", false);
                    if (!dict.ContainsKey("type")) dict.Add("type", "shape");
                    // A name already present, IsStart and type included, makes Add throw; the
                    // empty catch then ends the handler with the grid unchanged.
                    dict.Add(PC.newname, PC.newvalue);
                    PropGridTemplate.SelectedObject = null;
                    PropGridTemplate.SelectedObject = dict;
                    PropGridTemplate.UpdateSourceMode = UpdateSourceMode.Immediate;
                    Workspace.Step_to_propgrid(dict, PropGridTemplate);
                }
            }
            catch (Exception)
            {
            }
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            if (oldprops != PropGridTemplate.Properties)
                newprops = GetDict();
            this.Close();
        }

        private void BtnRemove_OnClick(object sender, RoutedEventArgs e)
        {
            PropertyItem p = PropGridTemplate.SelectedPropertyItem;
            if (p is null) return;
            if (reserved.Contains(p.Name))
            {
                MessageBox.Show("'" + p.Name + "' is a reserved property. You cannot remove reserved properties.", "Reserved Property", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            else if (MessageBox.Show("Remove property '" + p.Name + "'?", "Remove property", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var dict = GetDict();
                if (!dict.ContainsKey("IsStart")) dict.Add("IsStart", false);
                if (!dict.ContainsKey("type")) dict.Add("type", "shape");

                // Unlike the add path, SelectedObject is not given dict again after the removal;
                // only Step_to_propgrid receives it.
                PropGridTemplate.SelectedObject = null;
                dict.Remove(p.Name);
                Workspace.Step_to_propgrid(dict, PropGridTemplate);
            }
        }

        /// <summary>
        /// Keys come from each item's DisplayName in grid order; two items sharing a DisplayName
        /// would make Add throw.
        /// </summary>
        public Dictionary<string, object> GetDict()
        {
            var dict = new Dictionary<string, object>();
            foreach (PropertyItem p in PropGridTemplate.Properties)
                dict.Add(p.DisplayName, p.Value);
            return dict;
        }

        private void PropGridTemplate_LostFocus(object sender, RoutedEventArgs e)
        {
        }
    }

    public class TreeNode
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public List<TreeNode> Children { get; set; } = new List<TreeNode>();

        /// <summary>
        /// Static, so shared by every tree and reset by each CreateTree call; it holds dictionaries
        /// already expanded, matched by reference, so one reached twice is expanded once.
        /// </summary>
        public static List<Dictionary<string, object>> done;

        public static TreeNode CreateTree(object obj)
        {
            TreeNode node = new TreeNode();
            node.Name = "Variable values";
            done = new List<Dictionary<string, object>>();
            // obj must be null or implement IDictionary<string, object>, or the cast throws;
            // BuildTree expands only a concrete Dictionary<string, object>, so null or another
            // implementation gives a root with no children.
            IDictionary<string, object> dict = (IDictionary<string, object>)obj;
            BuildTree(dict, node);
            return node;
        }

        /// <summary>
        /// Handles three kinds of item and leaves all others as leaves: a key/value pair adds one
        /// child and recurses into its value, an ArrayList adds children named [0], [1] and so on,
        /// and a dictionary sends each entry through add_tree_nodes. For example, {"a": 5} gives
        /// child "a" with Value "5", and BuildTree(5) then adds nothing.
        /// </summary>
        public static void BuildTree(object item, TreeNode node)
        {
            if (item is KeyValuePair<string, object> || item is KeyValuePair<string, string>)
            {
                var kv = item is KeyValuePair<string, string> text ? new KeyValuePair<string, object>(text.Key, text.Value) : (KeyValuePair<string, object>)item;
                TreeNode child = new TreeNode();
                child.Name = kv.Key;
                child.Value = GetValueAsString(kv.Value);
                // GetValueAsString gives "{}" for any generic value, such as a nested dictionary,
                // whose contents appear as children instead.
                if (child.Value == "{}")
                    child.Value = "";
                node.Children.Add(child);
                BuildTree(kv.Value, child);
            }
            else if (item is ArrayList)
            {
                var list = (ArrayList)item;
                int current = 0;
                foreach (var current_item in list)
                {
                    TreeNode child = new TreeNode();
                    child.Name = string.Format("[{0}]", current);
                    child.Value = "";
                    node.Children.Add(child);
                    BuildTree(current_item, child);
                    current++;
                }
            }
            else if (item is Dictionary<string, object>)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)item;
                if (done.Contains(dict))
                    return;
                if (dict is null)
                    return;
                foreach (KeyValuePair<string, object> kv in dict)
                    add_tree_nodes(kv, node);
                done.Add(dict);
            }

        }


        /// <summary>
        /// The value's text is parsed as JSON; a JSON object becomes a child named by the key and
        /// built from the converted dictionary. Any other outcome reaches BuildTree(d, node): text
        /// that is not JSON falls back to a string, and the cast below throws for anything but a
        /// dictionary or null, landing in the outer catch. A Dictionary or ArrayList value, whose
        /// ToString is not JSON, thus still becomes a pair node and is expanded there.
        /// </summary>
        private static void add_tree_nodes(KeyValuePair<string, object> d, TreeNode node)
        {
            try
            {
                if (d.Value != null)
                {
                    object val;
                    try
                    {
                        val = Newtonsoft.Json.JsonConvert.DeserializeObject(d.Value.ToString());
                    }
                    catch
                    {
                        val = d.Value.ToString();
                    }
                    if (val is Newtonsoft.Json.Linq.JObject)
                    {
                        Dictionary<string, object> result = Jobject_to_object(val as Newtonsoft.Json.Linq.JObject);
                        TreeNode child = new TreeNode();
                        child.Name = d.Key;
                        child.Value = "";
                        node.Children.Add(child);
                        BuildTree(result, child);
                        return;
                    }
                    // For example, the JArray parsed from "[1,2]" fails this cast, so the entry
                    // shows its raw text "[1,2]" as Value with no children.
                    Dictionary<string, object> variables = (Dictionary<string, object>)val;
                    if (variables is null)
                    {
                        BuildTree(d, node);
                        return;
                    }
                    KeyValuePair<string, object> kv = new KeyValuePair<string, object>(d.Key, variables);
                    BuildTree(kv, node);
                }
                else
                {
                    BuildTree(d, node);
                }
            }
            catch
            {
                BuildTree(d, node);
            }
        }

        /// <summary>
        /// Recursively converts JObject representation into a dictionary 
        /// </summary>
        /// <param name="attr">JObject from deserialized JSON</param>
        private static Dictionary<string, object> Jobject_to_object(Newtonsoft.Json.Linq.JObject attr)
        {
            // A nested object recurses, an array goes through Jobject_to_List and so is wrapped
            // once more under its own key, and anything else keeps its JValue's raw value, or null
            // for other tokens. For example, {"k":[{"a":1}]} becomes {"k": {"k": {"a": 1}}}.
            Dictionary<string, object> attrs = new Dictionary<string, object>();
            foreach (var pair in attr)
                if (pair.Value != null && pair.Value.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                {
                    Dictionary<string, object> temp = Jobject_to_object(pair.Value as Newtonsoft.Json.Linq.JObject);
                    if (!attrs.ContainsKey(pair.Key))
                        attrs.Add(pair.Key, temp);
                }
                else if (pair.Value != null && pair.Value.GetType() == typeof(Newtonsoft.Json.Linq.JArray))
                {
                    Dictionary<string, object> list = Jobject_to_List(pair.Value as Newtonsoft.Json.Linq.JArray, pair.Key);
                    if (!attrs.ContainsKey(pair.Key))
                        attrs.Add(pair.Key, list);
                }
                else
                {
                    if (!attrs.ContainsKey(pair.Key))
                        attrs.Add(pair.Key, (pair.Value as Newtonsoft.Json.Linq.JValue)?.Value);
                }
            return attrs;
        }

        /// <summary>
        /// Recursively converts JArray representation into a dictionary keyed by the given name
        /// </summary>
        /// <param name="attr">JArray from deserialized JSON</param>
        private static Dictionary<string, object> Jobject_to_List(Newtonsoft.Json.Linq.JArray attr, string name)
        {
            // Only the first object or array element is kept, and scalar elements are dropped. For
            // example, [{"x":1},{"x":2}] named "items" gives {"items": {"x":1}}.
            Dictionary<string, object> attrs = new Dictionary<string, object>();
            foreach (var pair in attr)
            {
                if (pair.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                {
                    Dictionary<string, object> temp = Jobject_to_object(pair as Newtonsoft.Json.Linq.JObject);
                    if (!attrs.ContainsKey(name))
                        attrs.Add(name, temp);
                }
                // A nested array is keyed by the same name again, so [[{"x":1}]] named "a" gives
                // {"a": {"a": {"x": 1}}}.
                if (pair.GetType() == typeof(Newtonsoft.Json.Linq.JArray) && !attrs.ContainsKey(name))
                    attrs.Add(name, Jobject_to_List(pair as Newtonsoft.Json.Linq.JArray, name));
            }

            return attrs;
        }

        /// <summary>
        /// Gives "null" for null, "[]" for any array whatever its length, the count for an
        /// ArrayList (three items give "[3]"), "{}" for any generic type, and ToString otherwise. A
        /// generic List&lt;T&gt; therefore shows "{}", and as BuildTree expands only ArrayList, its
        /// items get no child nodes.
        /// </summary>
        private static string GetValueAsString(object value)
        {
            if (value is null)
                return "null";

            var type = value.GetType();
            if (type.IsArray)
            {
                return "[]";
            }
            else if (value is ArrayList)
            {
                var list = value as ArrayList;
                return string.Format("[{0}]", list.Count);
            }
            else if (type.IsGenericType)
            {
                return "{}";
            }
            else return value.ToString();
        }
    }
}
