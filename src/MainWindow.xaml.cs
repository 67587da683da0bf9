using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Python.Runtime;
using Syncfusion.Windows.Tools.Controls;

namespace BPMN_RPA_Studio
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public Diagram Dg;
        public string Installpath;
        public Python PythonRunner;
        private ListView activeList;

        public MainWindow()
        {
            Installpath = typeof(MainWindow).Assembly.Location.Replace("BPMN-RPA Studio.dll", "");
            new LicenseValidator().ValidateLicense(Installpath);
            InitializeComponent();
            new SQL();
            PythonRunner = new Python();
            if (PythonEngine.IsInitialized)
                PythonEngine.BeginAllowThreads();
            Dg = new Diagram(DiagramControl, PropGrid);
            Dg.Add_start();
            Dg.Move_start_to_middle();

            Add_template_set("Standard", new Template().Create_standard_shapes());
            Directory.CreateDirectory(Installpath + "\\TemplateSets");
            foreach (string file in Directory.GetFiles(Installpath + "\\TemplateSets", "*.tpl"))
            {
                var templates = JsonConvert.DeserializeObject<List<Template>>(File.ReadAllText(file));
                foreach (var template in templates)
                    template.fields = ((JObject)template.fields).ToObject<ExpandoObject>();
                Add_template_set(Path.GetFileNameWithoutExtension(file), templates);
            }
        }

        public List<string> Get_Visual_Template_Sets()
        {
            return Templates.Children.OfType<ListView>().Select(lv => DockingManager.GetHeader(lv).ToString()).ToList();
        }

        public ListView Get_visual_Template_Set_list(string name)
        {
            return Templates.Children.OfType<ListView>().FirstOrDefault(lv => DockingManager.GetHeader(lv).ToString() == name);
        }

        /// <summary>
        /// A library that is already listed under this name gets the templates in place of its own.
        /// </summary>
        public void Add_template_set(string name, List<Template> templates)
        {
            ListView lst = Get_visual_Template_Set_list(name);
            if (lst == null)
            {
                lst = new ListView();
                Templates.Children.Add(lst);
                DockingManager.SetDockingManager(lst, Templates);
                DockingManager.SetSideInDockedMode(lst, DockSide.Top);
                DockingManager.SetHeader(lst, name);
                lst.Name = name.Replace(" ", "_");
                lst.MouseMove += TemplateList_MouseMove;
                lst.MouseDown += TemplateList_MouseDown;
                lst.GotFocus += Lv_GotFocus;
                lst.MouseDoubleClick += Template_list_MouseDoubleClick;
                lst.ContextMenu = TemplateContextMenu();
                lst.AllowDrop = true;
                lst.DragOver += Lv_DragOver;
                lst.Drop += Lv_Drop;
                lst.DragLeave += Lv_DragLeave;
            }
            lst.ItemsSource = templates;
        }

        public void Save_template_set(ListView lv)
        {
            File.WriteAllText(Template_set_file(lv), JsonConvert.SerializeObject(lv.Items));
        }

        private string Template_set_file(ListView lv)
        {
            return Installpath + "\\TemplateSets\\" + Extensions.FirstCharToUpper(lv.Name.Replace("_", " ")) + ".tpl";
        }

        public Diagram.StepShape Add_template_to_diagram(Template template)
        {
            return Dg.Add_shape(template.type == "shape" ? "task" : template.type, template.label, Dg.Template_to_step(template));
        }

        public void TemplateList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeList = (ListView)sender;
        }

        public void TemplateList_MouseMove(object sender, MouseEventArgs e)
        {
            var lv = (ListView)sender;
            if (e.LeftButton == MouseButtonState.Pressed && lv.SelectedItem is Template template)
                DragDrop.DoDragDrop(lv, new DataObject(typeof(Template), template), DragDropEffects.Copy);
        }

        public void Lv_GotFocus(object sender, RoutedEventArgs e)
        {
            activeList = (ListView)sender;
        }

        public void Template_list_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (((ListView)sender).SelectedItem is Template template)
                Add_template_to_diagram(template);
        }

        public void Lv_DragOver(object sender, DragEventArgs e)
        {
            var lv = (ListView)sender;
            var template = e.Data.GetData(typeof(Template)) as Template;
            e.Effects = template != null && !lv.Items.Contains(template) ? DragDropEffects.Copy : DragDropEffects.None;
            if (e.Effects == DragDropEffects.Copy)
                lv.Background = Brushes.LightBlue;
            e.Handled = true;
        }

        public void Lv_DragLeave(object sender, DragEventArgs e)
        {
            ((ListView)sender).ClearValue(BackgroundProperty);
        }

        public void Lv_Drop(object sender, DragEventArgs e)
        {
            var lv = (ListView)sender;
            lv.ClearValue(BackgroundProperty);
            if (e.Data.GetData(typeof(Template)) is Template template && !lv.Items.Contains(template))
            {
                var templates = lv.Items.Cast<Template>().ToList();
                templates.Add(template);
                lv.ItemsSource = templates;
                Save_template_set(lv);
            }
        }

        private void DiagramControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(Template)) is Template template)
            {
                var shape = Add_template_to_diagram(template);
                var point = e.GetPosition(DiagramControl);
                shape.OffsetX = point.X;
                shape.OffsetY = point.Y;
            }
        }

        public ContextMenu TemplateContextMenu()
        {
            var menu = new ContextMenu();
            void Add(string header, Action<ListView> action)
            {
                var item = new MenuItem { Header = header };
                item.Click += (s, e) => action(activeList);
                menu.Items.Add(item);
            }
            Add("New shape...", lv => new NewShapeToLibrary(this) { Owner = this }.ShowDialog());
            Add("Add selected shape", Add_selected_shape);
            Add("Properties...", Template_properties);
            Add("Rename library...", Rename_library);
            return menu;
        }

        private void Add_selected_shape(ListView lv)
        {
            var shape = Dg.Get_selected_shape();
            if (shape == null)
                return;
            var templates = lv.Items.Cast<Template>().ToList();
            templates.Add(Dg.Step_To_Template(shape.step));
            lv.ItemsSource = templates;
            Save_template_set(lv);
        }

        private void Template_properties(ListView lv)
        {
            if (!(lv.SelectedItem is Template template))
                return;
            var props = new TemplateProps { Workspace = Dg, Owner = this };
            var step = Dg.Template_to_step(template);
            props.PropGridTemplate.SelectedObject = step;
            Dg.Step_to_propgrid(step, props.PropGridTemplate);
            props.ShowDialog();
            if (props.newprops != null)
            {
                var templates = lv.Items.Cast<Template>().ToList();
                templates[templates.IndexOf(template)] = Dg.Step_To_Template(props.newprops);
                lv.ItemsSource = templates;
                Save_template_set(lv);
            }
        }

        private void Rename_library(ListView lv)
        {
            var rename = new RenameLib { Owner = this };
            rename.txtName.Text = DockingManager.GetHeader(lv).ToString();
            rename.ShowDialog();
            if (string.IsNullOrEmpty(rename.NewName))
                return;
            File.Delete(Template_set_file(lv));
            DockingManager.SetHeader(lv, rename.NewName);
            lv.Name = rename.NewName.Replace(" ", "_");
            Save_template_set(lv);
        }
    }
}
