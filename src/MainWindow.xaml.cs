/*
 * Hosts the flow designer: it builds the diagram, loads the template libraries (the built-in
 * Standard set, then every .tpl file under TemplateSets in the install folder), fills the option
 * fields from the saved settings and opens a .flw passed as the first startup argument. Menu
 * handlers send work to Dg for drawing and saving, to PythonRunner for import, running and script
 * creation, and to Git for version control. Long calls go through Run_in_background or Task.Run,
 * and every UI update from those threads goes back through Dispatcher. CurrentFile,
 * Dg.IsDirtyFlow, activeList and stepEvent are the state the handlers share.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BPMN_RPA_Studio.Properties;
using Microsoft.Win32;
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
        /// <summary>
        /// The Diagram built over DiagramControl and PropGrid; drawing, loading, saving and
        /// selection all go through it.
        /// </summary>
        public Diagram Dg;
        /// <summary>
        /// Folder of the assembly, found by cutting the dll name out of its location, so it keeps
        /// its trailing separator; the TemplateSets and Git paths are built on it.
        /// </summary>
        public string Installpath;
        /// <summary>
        /// Replaced by Start_python when options are saved while the engine is still not
        /// initialised.
        /// </summary>
        public Python PythonRunner;
        /// <summary>
        /// An empty value means the flow has no file yet, which makes Save_flow ask for a name;
        /// Open_flow sets it, while New_flow and the flow import clear it.
        /// </summary>
        public string CurrentFile = "";
        /// <summary>
        /// The template list that was last pressed or focused; every context-menu item acts on this
        /// list at click time.
        /// </summary>
        private ListView activeList;
        /// <summary>
        /// Gate for a debug run, or null for a plain run, in which case the Reset in
        /// Python_StepStarted and the Set in NextStep_Click do nothing.
        /// </summary>
        private ManualResetEvent stepEvent;

        public MainWindow()
        {
            // For example, an assembly at C:\Apps\BPMN-RPA Studio.dll gives C:\Apps\.
            Installpath = typeof(MainWindow).Assembly.Location.Replace("BPMN-RPA Studio.dll", "");
            new LicenseValidator().ValidateLicense(Installpath);
            InitializeComponent();
            new SQL();
            Start_python();
            Dg = new Diagram(DiagramControl, PropGrid);
            Dg.ItemAdded += Dg_ItemAdded;
            // Leaves the canvas with one start shape in the middle, no file and a clean flag.
            New_flow();

            // The Standard set is added before the files are read, so a Standard.tpl file replaces
            // its templates in the same list, because Add_template_set reuses a list that has the
            // same header.
            Add_template_set("Standard", new Template().Create_standard_shapes());
            // CreateDirectory does nothing when the folder exists, and on a first run it creates
            // the folder so that GetFiles finds an empty folder instead of a missing one.
            Directory.CreateDirectory(Installpath + "\\TemplateSets");
            foreach (string file in Directory.GetFiles(Installpath + "\\TemplateSets", "*.tpl"))
            {
                // Json.NET leaves the object-typed fields property as a JObject.
                var templates = JsonConvert.DeserializeObject<List<Template>>(File.ReadAllText(file));
                foreach (var template in templates)
                    template.fields = ((JObject)template.fields).ToObject<ExpandoObject>();
                // The file name becomes the list header; My lib.tpl gives a list headed My lib.
                Add_template_set(Path.GetFileNameWithoutExtension(file), templates);
            }

            PythonLocation.Text = Settings.Default.PythonLocation;
            RunInput.Text = Settings.Default.RunInput;
            GitUrl.Text = Settings.Default.GitUrl;
            GitRepo.Text = Settings.Default.GitRepo;
            GitUser.Text = Settings.Default.GitUser;
            // The password is kept encrypted in the settings; Decrypt gives null for a text it
            // cannot decrypt, and ?? "" then leaves the box empty.
            GitPwd.Password = new AesCrypto().Decrypt("", Settings.Default.GitPwd) ?? "";
            GitEmail.Text = Settings.Default.GitEmail;

            var args = ((StartupEventArgs)Application.Current.Properties["EventArgs"]).Args;
            // Only the first argument is looked at, and only when it ends in .flw in any letter
            // case.
            if (args.Length > 0 && args[0].ToLower().EndsWith(".flw"))
                Open_flow(args[0]);
        }

        /// <summary>
        /// The runner raises its events off the UI thread, which is why each handler marshals
        /// through Dispatcher.Invoke.
        /// </summary>
        private void Start_python()
        {
            PythonRunner = new Python();
            // BeginAllowThreads releases the interpreter lock held by the initialising thread, so
            // the Task.Run workers can take it; it is only called on an initialised engine.
            if (PythonEngine.IsInitialized)
                PythonEngine.BeginAllowThreads();
            PythonRunner.BackgroundProcessStarted += (s, e) => Dispatcher.Invoke(() => Mouse.OverrideCursor = Cursors.Wait);
            PythonRunner.BackgroundProcessEnded += (s, e) => Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
            PythonRunner.StepStarted += Python_StepStarted;
            PythonRunner.StepFinished += Python_StepFinished;
            PythonRunner.StepError += (s, e) => Dispatcher.Invoke(() => Output.Text = e.Results);
        }

        /// <summary>
        /// Callers stop when this returns false, so no save prompt or file dialog follows the
        /// warning.
        /// </summary>
        private bool Python_ready()
        {
            if (PythonEngine.IsInitialized)
                return true;
            MessageBox.Show("The path to your Python.exe file is still unknown. Please enter the path in the 'Options' tab (file --> Options)...",
                "Path to Python unknown", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Runs a long call on a worker thread under the wait cursor; an exception is shown to the user.
        /// </summary>
        private void Run_in_background(Action work)
        {
            // The wait cursor is set on the UI thread before the task starts, and the finally
            // block restores it after success or failure alike.
            Mouse.OverrideCursor = Cursors.Wait;
            Task.Run(() =>
            {
                try
                {
                    // The work runs on a pool thread, so anything it changes in the UI must go
                    // through Dispatcher.Invoke, as the import handlers do.
                    work();
                }
                catch (Exception ex)
                {
                    // Catching here shows the failure to the user; without it the exception would
                    // stay inside the task unseen.
                    Dispatcher.Invoke(() => MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error));
                }
                finally
                {
                    Dispatcher.Invoke(() => Mouse.OverrideCursor = null);
                }
            });
        }

        /// <summary>
        /// True means the caller may go on: a clean flow or No gives true, Yes gives true only when
        /// the save completes (not when the file dialog is cancelled), and Cancel gives false.
        /// </summary>
        private bool Ask_to_save()
        {
            if (!Dg.IsDirtyFlow)
                return true;
            var answer = MessageBox.Show("Save the changes to the flow?", "Save flow", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            return answer == MessageBoxResult.No || (answer == MessageBoxResult.Yes && Save_flow(false));
        }

        /// <summary>
        /// A cancelled dialog returns false and leaves CurrentFile and the dirty flag unchanged.
        /// </summary>
        private bool Save_flow(bool saveAs)
        {
            if (saveAs || CurrentFile.Length == 0)
            {
                var dialog = new SaveFileDialog { Title = "Save BPMN-RPA Flow", Filter = "BPMN-RPA flows (*.flw)|*.flw" };
                if (dialog.ShowDialog() != true)
                    return false;
                CurrentFile = dialog.FileName;
            }
            // Saving comes before the flag is cleared, so if Save_diagram throws, the flow stays
            // marked as changed.
            Dg.Save_diagram(CurrentFile);
            Dg.IsDirtyFlow = false;
            return true;
        }

        private void Clear_diagram()
        {
            // Open_flow, the flow import and New_flow all call this so that they start from an
            // empty canvas.
            Dg.Cc.Clear();
            Dg.Nc.Clear();
            Dg.Information = "";
        }

        private void Open_flow(string file)
        {
            // The file is loaded before the canvas is cleared, so a load that throws leaves the
            // current diagram in place.
            var steps = Dg.Load_diagram(file);
            Clear_diagram();
            Dg.Draw_flow(steps);
            CurrentFile = file;
            // Cleared after drawing, so the freshly loaded flow counts as unchanged.
            Dg.IsDirtyFlow = false;
        }

        private void New_flow()
        {
            Clear_diagram();
            Dg.Add_start();
            Dg.Move_start_to_middle();
            CurrentFile = "";
            Dg.IsDirtyFlow = false;
        }

        private void New_Click(object sender, RoutedEventArgs e)
        {
            if (Ask_to_save())
                New_flow();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Open BPMN-RPA Flow", Filter = "BPMN-RPA flows (*.flw)|*.flw" };
            // Because of the short circuit, the open dialog is not shown when the user cancels the
            // save prompt.
            if (Ask_to_save() && dialog.ShowDialog() == true)
                Open_flow(dialog.FileName);
        }

        private void ImportFlow_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Import flow", Filter = "BPMN-RPA flows (*.flw)|*.flw" };
            // Python is checked first, so a missing Python path gives no save prompt or dialog.
            if (!Python_ready() || !Ask_to_save() || dialog.ShowDialog() != true)
                return;
            Run_in_background(() =>
            {
                // Parsing runs on the worker thread; only clearing and drawing go back to the UI
                // thread.
                var steps = PythonRunner.Get_flow(dialog.FileName);
                Dispatcher.Invoke(() =>
                {
                    Clear_diagram();
                    Dg.Draw_flow(steps);
                    // Clearing the name makes the next save ask for a file instead of writing over
                    // the imported file.
                    CurrentFile = "";
                });
            });
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Save_flow(false);
        }

        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {
            Save_flow(true);
        }

        private void SaveBlock_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Title = "Save selection as block", Filter = "BPMN-RPA blocks (*.blk)|*.blk" };
            if (dialog.ShowDialog() == true)
                File.WriteAllText(dialog.FileName, JsonConvert.SerializeObject(Dg.Get_selected_blocks_in_right_sequence()));
        }

        private void InsertBlock_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Insert block", Filter = "BPMN-RPA blocks (*.blk)|*.blk" };
            if (dialog.ShowDialog() == true)
                Dg.Draw_flow(Dg.Jarray_to_object(JArray.Parse(File.ReadAllText(dialog.FileName))), true);
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            MainTabs.SelectedItem = OptionsTab;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing stops when the user cancels the prompt or the save dialog.
            e.Cancel = !Ask_to_save();
        }

        private void AddProp_Click(object sender, RoutedEventArgs e)
        {
            if (Dg.Get_selected_shape() != null)
                new AddProp { ActiveDiagram = Dg, propgrid = PropGrid, Owner = this }.ShowDialog();
        }

        private void DelProp_Click(object sender, RoutedEventArgs e)
        {
            var shape = Dg.Get_selected_shape();
            if (shape == null)
                return;
            var delete = new DelProp { dg = Dg, shape = shape, Owner = this };
            // The dialog lists the keys of the selected shape's step to choose from.
            delete.PropListBox.ItemsSource = shape.step.Keys.ToList();
            delete.ShowDialog();
        }

        /// <summary>
        /// Connectors that the user draws are plain ConnectorViewModels; they are converted once the
        /// add has finished, since Add_connector adds to the same collection.
        /// </summary>
        private void Dg_ItemAdded(object sender, DiagramItemAddedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (var conn in Dg.Get_selected_connectors_to_convert())
                    Dg.Connector_to_step_connector(conn);
            }));
        }

        private void CheckFlow_Click(object sender, RoutedEventArgs e)
        {
            var check = new FlowCheck(this);
            check.Check_For_Errors();
            check.ShowErrors();
        }

        private void ErrorListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Tag of each error item holds the id of the shape it is about; an item without a
            // matching shape does nothing.
            if (ErrorListView.SelectedItem is ListViewItem item && Dg.Get_shape_by_id(item.Tag as string) is Diagram.StepShape shape)
            {
                // Other shapes are deselected first so that only the shape with the error stays
                // selected; ?. covers a null result.
                Dg.Get_selected_shapes()?.ForEach(s => s.IsSelected = false);
                shape.IsSelected = true;
            }
        }

        private void ImportModule_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = "Import Python module", Filter = "Python modules (*.py)|*.py" };
            if (!Python_ready() || dialog.ShowDialog() != true)
                return;
            Run_in_background(() =>
            {
                var templates = PythonRunner.Get_functions_from_module(dialog.FileName);
                // The module's functions become a library named after the file (tools.py gives
                // tools), saved at once as a .tpl so it loads again on the next start; importing
                // the same module again replaces that list's templates.
                Dispatcher.Invoke(() => Save_template_set(Add_template_set(Path.GetFileNameWithoutExtension(dialog.FileName), templates)));
            });
        }

        private void Run_Click(object sender, RoutedEventArgs e)
        {
            // Null means no stepping, so the runner gets no gate.
            Run_flow(null);
        }

        private void Debug_Click(object sender, RoutedEventArgs e)
        {
            // The event starts unsignalled, so the run waits on it until Next step sets it.
            Run_flow(new ManualResetEvent(false));
        }

        private void Run_flow(ManualResetEvent resetEvent)
        {
            // The runner reads the flow from its file, so the flow must be saved first; a
            // cancelled save stops the run.
            if (!Python_ready() || !Save_flow(false))
                return;
            var input = new Commit { Owner = this };
            input.ShowDialog();
            // The Commit dialog is reused to ask for the run input; null means it was cancelled.
            if (input.NewName == null)
                return;
            // Cleared so that a Stop from an earlier run does not end this one.
            Settings.Default.StopRunning = false;
            stepEvent = resetEvent;
            // CurrentFile is copied before the task starts, so a later change on the UI thread
            // does not reach this run.
            string file = CurrentFile;
            Task.Run(() =>
            {
                PythonRunner.Run_flow(file, input.NewName, resetEvent);
                // Runs after Run_flow returns, to clear the connector highlighting left by
                // Python_StepStarted.
                Dispatcher.Invoke(Dg.Reset_styles);
            });
        }

        private void Python_StepStarted(object sender, StepEventArgs e)
        {
            // A ManualResetEvent stays open once set, so closing it at each step start keeps one
            // Next click from letting all later steps through.
            stepEvent?.Reset();
            Dispatcher.Invoke(() =>
            {
                Output.Text = e.Results;
                var shape = Dg.Get_shape_by_id(e.StepId);
                if (shape != null)
                    foreach (var conn in Dg.Get_connectors_by_Target(shape))
                        Dg.Set_connector_style(conn, true);
            });
        }

        private void Python_StepFinished(object sender, StepEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Get_python_output gives a single value entry for output that is not JSON, so
                // that text is shown; output made of JSON objects normally has no value key, and
                // then Output keeps its text.
                if (PythonRunner.Get_python_output(e.Results)?.FirstOrDefault()?.GetValueOrDefault("value") is string text)
                    Output.Text = text;
                if (e.Properties != null)
                    Variables.ItemsSource = new[] { TreeNode.CreateTree(e.Properties) };
            });
        }

        private void NextStep_Click(object sender, RoutedEventArgs e)
        {
            stepEvent?.Set();
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            // This only sets the flag; Run_flow clears it again before each run.
            Settings.Default.StopRunning = true;
        }

        private void CreateScript_Click(object sender, RoutedEventArgs e)
        {
            // The script is built from the saved file, so an unsaved flow is saved first; the
            // tests show flow.flw giving flow.py in the chosen folder.
            if (!Python_ready() || !Save_flow(false))
                return;
            var dialog = new System.Windows.Forms.FolderBrowserDialog();
            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            string file = CurrentFile;
            Run_in_background(() => PythonRunner.create_script(file, dialog.SelectedPath));
        }

        private Git New_git(bool bypasswarning = false)
        {
            // Every Git action builds a new object from the saved settings, not from the text in
            // the option boxes, so unsaved edits there have no effect.
            return new Git(Settings.Default.GitUrl, Settings.Default.GitRepo, CurrentFile, Installpath, bypasswarning);
        }

        private void Clone_Click(object sender, RoutedEventArgs e)
        {
            // Only the clone passes true for bypasswarning.
            Run_in_background(() => New_git(true).CloneAndEnumerateCommitsFromHead());
        }

        private void CommitFlow_Click(object sender, RoutedEventArgs e)
        {
            if (!Save_flow(false))
                return;
            var comments = new Commit { Owner = this };
            comments.label.Content = "Comments:";
            comments.ShowDialog();
            string file = CurrentFile;
            // A cancelled comment dialog leaves NewName null, which becomes an empty message, and
            // the commit still runs.
            Run_in_background(() => New_git().CommitChanges(Settings.Default.GitUser, Settings.Default.GitEmail, file, comments.NewName ?? ""));
        }

        private void Push_Click(object sender, RoutedEventArgs e)
        {
            Run_in_background(() => New_git().Push());
        }

        private void Pull_Click(object sender, RoutedEventArgs e)
        {
            Run_in_background(() => New_git().Pull());
        }

        private void Repository_Click(object sender, RoutedEventArgs e)
        {
            var git = New_git();
            // Nothing is shown when the Git object has no repo.
            if (git.repo == null)
                return;
            var repository = new EditRepo { git = git, Owner = this };
            foreach (var branch in git.Get_Branches())
                repository.cmbBranch.Items.Add(new ComboBoxItem { Content = branch.FriendlyName });
            repository.ShowDialog();
        }

        private void TruncateHistory_Click(object sender, RoutedEventArgs e)
        {
            var keep = new Commit { Owner = this };
            keep.label.Content = "Number of commits to keep:";
            keep.ShowDialog();
            // Input that is not a whole number cancels the action; an entry of 5 passes 5 for the
            // repository in the Git folder under Installpath.
            if (int.TryParse(keep.NewName, out int count))
                Run_in_background(() => new RepositoryUtility().TruncateCommits(Installpath + @"\Git", count));
        }

        private void SaveOptions_Click(object sender, RoutedEventArgs e)
        {
            Settings.Default.PythonLocation = PythonLocation.Text;
            Settings.Default.RunInput = RunInput.Text;
            Settings.Default.GitUrl = GitUrl.Text;
            Settings.Default.GitRepo = GitRepo.Text;
            Settings.Default.GitUser = GitUser.Text;
            // The password is stored encrypted and read back with Decrypt in the constructor.
            Settings.Default.GitPwd = new AesCrypto().Encrypt("", GitPwd.Password);
            Settings.Default.GitEmail = GitEmail.Text;
            Settings.Default.Save();
            PythonRunner.SetRegKey(Settings.Default.PythonLocation);
            // A new runner is built only while the engine is down, so a working engine is not
            // started again.
            if (!PythonEngine.IsInitialized)
                Start_python();
        }

        public List<string> Get_Visual_Template_Sets()
        {
            // Template lists are told apart by their docking header, not by their WPF Name.
            return Templates.Children.OfType<ListView>().Select(lv => DockingManager.GetHeader(lv).ToString()).ToList();
        }

        public ListView Get_visual_Template_Set_list(string name)
        {
            // Gives null when no list has this header, and Add_template_set then creates one.
            return Templates.Children.OfType<ListView>().FirstOrDefault(lv => DockingManager.GetHeader(lv).ToString() == name);
        }

        /// <summary>
        /// A library that is already listed under this name gets the templates in place of its own.
        /// </summary>
        public ListView Add_template_set(string name, List<Template> templates)
        {
            ListView lst = Get_visual_Template_Set_list(name);
            if (lst == null)
            {
                lst = new ListView();
                Templates.Children.Add(lst);
                DockingManager.SetDockingManager(lst, Templates);
                DockingManager.SetSideInDockedMode(lst, DockSide.Top);
                DockingManager.SetHeader(lst, name);
                // Spaces become underscores in Name; Template_set_file turns them back, so a list
                // headed My lib is saved as My lib.tpl.
                lst.Name = name.Replace(" ", "_");
                lst.MouseMove += TemplateList_MouseMove;
                lst.MouseDown += TemplateList_MouseDown;
                lst.GotFocus += Lv_GotFocus;
                lst.MouseDoubleClick += Template_list_MouseDoubleClick;
                // Each list gets its own menu, but the menu items act on activeList rather than on
                // the list that owns the menu.
                lst.ContextMenu = TemplateContextMenu();
                lst.AllowDrop = true;
                lst.DragOver += Lv_DragOver;
                lst.Drop += Lv_Drop;
                lst.DragLeave += Lv_DragLeave;
            }
            // The whole source is replaced, not merged.
            lst.ItemsSource = templates;
            return lst;
        }

        public void Add_to_template_set(ListView lv, Template template)
        {
            // Items are copied into a new list because Items cannot be changed directly while
            // ItemsSource is set.
            var templates = lv.Items.Cast<Template>().ToList();
            templates.Add(template);
            lv.ItemsSource = templates;
            Save_template_set(lv);
        }

        public void Save_template_set(ListView lv)
        {
            // Items are written in their display order, as a list of templates that the
            // constructor reads back.
            File.WriteAllText(Template_set_file(lv), JsonConvert.SerializeObject(lv.Items));
        }

        private string Template_set_file(ListView lv)
        {
            // Underscores go back to spaces and the first letter is raised; a list named my_lib
            // writes My lib.tpl.
            return Installpath + "\\TemplateSets\\" + Extensions.FirstCharToUpper(lv.Name.Replace("_", " ")) + ".tpl";
        }

        public Diagram.StepShape Add_template_to_diagram(Template template)
        {
            // Templates of type shape are drawn as task; any other type is passed on unchanged.
            return Dg.Add_shape(template.type == "shape" ? "task" : template.type, template.label, Dg.Template_to_step(template));
        }

        public void TemplateList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            activeList = (ListView)sender;
        }

        public void TemplateList_MouseMove(object sender, MouseEventArgs e)
        {
            var lv = (ListView)sender;
            // A drag starts only while the left button is down over a selected template; the data
            // is stored under the Template type, which both drop targets ask for.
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
            // A list that already holds the template refuses it, so dragging within one list does
            // nothing, and only an accepted drag turns the list light blue.
            e.Effects = template != null && !lv.Items.Contains(template) ? DragDropEffects.Copy : DragDropEffects.None;
            if (e.Effects == DragDropEffects.Copy)
                lv.Background = Brushes.LightBlue;
            // Marking the event handled keeps the chosen effect.
            e.Handled = true;
        }

        public void Lv_DragLeave(object sender, DragEventArgs e)
        {
            ((ListView)sender).ClearValue(BackgroundProperty);
        }

        public void Lv_Drop(object sender, DragEventArgs e)
        {
            var lv = (ListView)sender;
            // A drop ends the drag without a DragLeave on this list, so the highlight is also
            // cleared here.
            lv.ClearValue(BackgroundProperty);
            if (e.Data.GetData(typeof(Template)) is Template template && !lv.Items.Contains(template))
                Add_to_template_set(lv, template);
        }

        private void DiagramControl_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(Template)) is Template template)
            {
                var shape = Add_template_to_diagram(template);
                // The drop point is measured against DiagramControl and becomes the new shape's
                // offset.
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
                // The list is read when the item is clicked, not when the menu is built.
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
            if (shape != null)
                Add_to_template_set(lv, Dg.Step_To_Template(shape.step));
        }

        private void Template_properties(ListView lv)
        {
            if (!(lv.SelectedItem is Template template))
                return;
            var props = new TemplateProps { Workspace = Dg, Owner = this };
            // The template is edited as a step in its own grid and turned back into a template
            // only if the dialog returns new properties.
            var step = Dg.Template_to_step(template);
            props.PropGridTemplate.SelectedObject = step;
            Dg.Step_to_propgrid(step, props.PropGridTemplate);
            props.ShowDialog();
            if (props.newprops != null)
            {
                var templates = lv.Items.Cast<Template>().ToList();
                // The edited template keeps the position of the original in the list.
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
            // An empty or null name leaves the library as it is.
            if (string.IsNullOrEmpty(rename.NewName))
                return;
            if (!NewShapeToLibrary.LibraryName.IsMatch(rename.NewName))
            {
                MessageBox.Show("A Library name starts with a letter and holds only letters, digits, spaces and underscores.", "Library name not valid", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // The old file is deleted before Name changes, because Template_set_file builds the
            // path from Name; without this the old .tpl would load again on the next start.
            File.Delete(Template_set_file(lv));
            DockingManager.SetHeader(lv, rename.NewName);
            lv.Name = rename.NewName.Replace(" ", "_");
            Save_template_set(lv);
        }
    }
}
