/*
 * Keeps a Syncfusion SfDiagram and a PropertyGrid in step with a flow stored as plain step
 * dictionaries, each StepShape or StepConnector holding its own in its step field. Draw_flow
 * builds shapes and then connectors from such a list, and Get_steps writes live geometry, ids and
 * ends back into the same dictionaries. Save_diagram and Load_diagram carry that list as Base64
 * JSON inside a small binary envelope. Selecting or pasting a shape loads its step into the grid
 * through Step_to_propgrid. Every node or connector collection change reruns CorrectVariables,
 * which walks the flow from the start shape and rewrites class references to earlier output
 * variables.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Python.Runtime;
using Syncfusion.UI.Xaml.Diagram;
using Syncfusion.UI.Xaml.Diagram.Layout;
using Syncfusion.UI.Xaml.Diagram.Stencil;
using Syncfusion.Windows.PropertyGrid;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Point = System.Windows.Point;
using Selector = System.Windows.Controls.Primitives.Selector;

namespace BPMN_RPA_Studio
{
    [Serializable]
    public class Diagram
    {
        /// <summary>
        /// Property-grid editor that hands out a ComboBoxAdv the caller assigns to comboEdit before
        /// use. Create returns that same instance every time, so one ComboEditor serves one grid
        /// row. Step_to_propgrid fills its ItemsSource with the options it parsed from
        /// shape_description.
        /// </summary>
        public class ComboEditor : ITypeEditor
        {
            public ComboBoxAdv comboEdit;

            public void Attach(PropertyViewItem property, PropertyItem info)
            {
                // For a writable property the selected item is bound two-way to the PropertyItem's
                // Value, with exception and data-error validation, so picking an option updates
                // that Value.
                if (info.CanWrite)
                {
                    Binding binding = new Binding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = info,
                        ValidatesOnExceptions = true,
                        ValidatesOnDataErrors = true
                    };
                    BindingOperations.SetBinding(comboEdit, Selector.SelectedItemProperty, binding);
                }
                else
                {
                    Binding binding = new Binding("Value")
                    {
                        Mode = BindingMode.OneWayToSource,
                        ValidatesOnDataErrors = true
                    };

                    BindingOperations.SetBinding(comboEdit, Selector.SelectedItemProperty, binding);
                }
            }

            public object Create(System.Reflection.PropertyInfo PropertyInfo)
            {
                return comboEdit;
            }

            public void Detach(PropertyViewItem property)
            {
            }
        }

        /// <summary>
        /// Editor that Step_to_propgrid registers for every string-typed property. Create builds a
        /// multi-line, borderless text box and stores it in text, so Attach must follow Create on
        /// the same instance; each Create replaces the stored box.
        /// </summary>
        public class SfTextBoxEditor : ITypeEditor
        {
            private Syncfusion.Windows.Controls.Input.SfTextBoxExt text;

            public void Attach(PropertyViewItem property, PropertyItem info)
            {
                // Writable properties get a two-way Text binding to the PropertyItem's Value;
                // other properties bind to the same Value without an explicit mode.
                if (info.CanWrite)
                {
                    Binding binding = new Binding("Value")
                    {
                        Mode = BindingMode.TwoWay,
                        Source = info,
                        ValidatesOnExceptions = true,
                        ValidatesOnDataErrors = true,
                    };
                    BindingOperations.SetBinding(text, TextBox.TextProperty, binding);
                }
                else
                {
                    Binding binding = new Binding("Value")
                    {
                        Source = info,
                        ValidatesOnExceptions = true,
                        ValidatesOnDataErrors = true,
                    };

                    BindingOperations.SetBinding(text, TextBox.TextProperty, binding);
                }
            }

            public object Create(System.Reflection.PropertyInfo propertyInfo)
            {
                text = new Syncfusion.Windows.Controls.Input.SfTextBoxExt
                {
                    AcceptsReturn = true,
                    BorderThickness = new Thickness(0),
                    VerticalAlignment = VerticalAlignment.Center,
                    TextAlignment = TextAlignment.Left,
                };

                return text;
            }

            public void Detach(PropertyViewItem property)
            {
            }
        }

        /// <summary>
        /// Flow connector that carries its step dictionary (id, type, source, target, and
        /// optionally value and segments) next to the diagram's own connector state.
        /// </summary>
        [Serializable]
        public class StepConnector : BpmnFlowViewModel
        {
            /// <summary>
            /// The plain data that Get_steps saves. Add_connector, Cc_CollectionChanged and
            /// Conn_PropertyChanged keep its id, source and target in line with the live connector.
            /// </summary>
            public Dictionary<string, object> step;

            /// <summary>
            /// Snapshot of the connector's end points and ports as a new dictionary under lowercase
            /// keys.
            /// </summary>
            public Dictionary<string, object> Node()
            {
                Dictionary<string, object> attrib = new Dictionary<string, object>
                {
                    { "sourcepoint", SourcePoint },
                    { "targetpoint", TargetPoint },
                    { "sourceport", SourcePort },
                    { "targetport", TargetPort }
                };
                return attrib;
            }
        }

        /// <summary>
        /// Diagram node paired with its step dictionary. The dictionary is what is saved, shown in
        /// the property grid and walked by CorrectVariables, while the view model holds position,
        /// size and style.
        /// </summary>
        [Serializable]
        public class StepShape : BpmnNodeViewModel
        {
            public Dictionary<string, object> step;

            /// <summary>
            /// Geometry snapshot that Get_steps stores under the step's node key and Draw_flow
            /// reads back; Draw_flow restores every key here except pivot.
            /// </summary>
            public Dictionary<string, object> Node()
            {
                Dictionary<string, object> attrib = new Dictionary<string, object>
                {
                    { "offsetx", OffsetX},
                    { "offsety", OffsetY},
                    { "pivot", Pivot },
                    { "rotateangle", RotateAngle },
                    { "unitwidth", UnitWidth },
                    { "unitheight", UnitHeight },
                    { "zindex", ZIndex }
                };
                return attrib;
            }

            public StepShape()
            {
            }
        }

        /// <summary>
        /// Used by Step_to_propgrid for any value whose text is true or false in any case. The
        /// combo box offers the strings True and False and binds its selected item two-way to the
        /// PropertyItem's Value, so a chosen value arrives as one of those two strings, not as a
        /// bool.
        /// </summary>
        public class TrueFalseEditor : ITypeEditor
        {
            private ComboBoxAdv _cmb;

            public void Attach(PropertyViewItem property, PropertyItem info)
            {
                Binding binding = new Binding("Value")
                {
                    Mode = BindingMode.TwoWay,
                    Source = info,
                    ValidatesOnExceptions = true,
                    ValidatesOnDataErrors = true
                };

                BindingOperations.SetBinding(_cmb, Selector.SelectedItemProperty, binding);
            }

            public object Create(System.Reflection.PropertyInfo propertyInfo)
            {
                _cmb = new ComboBoxAdv();
                _cmb.Items.Add("True");
                _cmb.Items.Add("False");
                return _cmb;
            }

            public void Detach(PropertyViewItem property)
            {
                // Dropping the combo box means Create must run again before the next Attach.
                _cmb = null;
            }
        }

        public Stencil ApplyStencil;
        public Style ApplyStyle;
        /// <summary>
        /// Typed view of DiagramMain.Connectors set in the constructor; Cc_CollectionChanged
        /// listens on it and several lookups enumerate it directly.
        /// </summary>
        public ConnectorCollection Cc;
        public FlowchartLayout DiagramLayout;
        public LayoutManager DiagramLayoutManager;
        public SfDiagram DiagramMain;
        /// <summary>
        /// Set true when Add_shape runs and whenever OnItemAdded, OnPropgridUpdated or
        /// OnNodeChanged runs.
        /// </summary>
        public bool IsDirtyFlow;
        /// <summary>
        /// Last centre computed by GetMiddle.
        /// </summary>
        public Point Middle;
        /// <summary>
        /// Typed view of DiagramMain.Nodes; its Count bounds the traversal rounds in the two
        /// right-sequence methods.
        /// </summary>
        public NodeCollection Nc;
        public PropertyGrid PropGrid;
        public List<string> ReservedKeywords = new List<string>() { "shape", "stepshape", "connector", "stepconnector", "classname" };
        /// <summary>
        /// Free text kept outside the drawn steps. Draw_flow takes it from a step that has an
        /// information key, and Save_diagram writes it back as an extra step whose id and type are
        /// information when it is not empty.
        /// </summary>
        public string Information = "";
        /// <summary>
        /// Start shape cached by Draw_flow and Get_start. Diagram_NodeChangedEvent reads it, so it
        /// is null until one of those has run.
        /// </summary>
        private StepShape start;

        public class TextChangedEventArgs
        {
            public string id;
            public string NewText;
        }

        /// <summary>
        /// Subscribes to grid and diagram events, then gives the diagram fresh node and connector
        /// collections and listens for their changes, so anything already on the diagram is
        /// dropped. Every later lookup reads these collections through DiagramMain, Nc or Cc.
        /// </summary>
        public Diagram(SfDiagram dg, PropertyGrid propGrid)
        {
            DiagramMain = dg;
            PropGrid = propGrid;
            propGrid.ValueChanged += Propgrid_ValueChanged;
            ((IGraphInfo)DiagramMain.Info).ItemSelectedEvent += Diagram_ItemSelectedEvent;
            ((IGraphInfo)DiagramMain.Info).ItemAdded += Diagram_ItemAdded;
            ((IGraphInfo)DiagramMain.Info).NodeChangedEvent += Diagram_NodeChangedEvent;

            DiagramMain.Nodes = new NodeCollection();
            Nc = DiagramMain.Nodes as NodeCollection;
            if (Nc != null)
                Nc.CollectionChanged += Nc_CollectionChanged;
            DiagramMain.Connectors = new ConnectorCollection();
            Cc = DiagramMain.Connectors as ConnectorCollection;
            if (Cc != null)
                Cc.CollectionChanged += Cc_CollectionChanged;

            ApplyStyle = new BpmnFlowViewModel().ConnectorGeometryStyle;
            DiagramMain.DefaultConnectorType = ConnectorType.BpmnFlow;
            DiagramLayoutManager = new LayoutManager();

            DiagramLayout = new FlowchartLayout
            {
                Orientation = FlowchartOrientation.TopToBottom,
                YesBranchDirection = BranchDirection.RightInFlow,
                NoBranchDirection = BranchDirection.SameAsFlow,
                HorizontalSpacing = 50,
                VerticalSpacing = 100
            };
            DiagramMain.LayoutManager = new LayoutManager()
            {
                Layout = DiagramLayout,
                RefreshFrequency = RefreshFrequency.PreserveDuplicates
            };

            // The diagram ends up using DiagramLayoutManager with DiagramLayout: top-to-bottom
            // flow, yes-branches to the right, no-branches along the flow, 50 horizontal and 100
            // vertical spacing. The manager built just above with PreserveDuplicates is replaced
            // by this assignment.
            DiagramMain.LayoutManager = DiagramLayoutManager;
            DiagramMain.LayoutManager.Layout = DiagramLayout;

            ApplyStencil = new Stencil
            {
                ExpandMode = Syncfusion.UI.Xaml.Diagram.ExpandMode.All,
                BorderThickness = new Thickness(0, 0, 1, 0),
                BorderBrush = new SolidColorBrush(Colors.Black)
            };
        }

        /// <summary>
        /// Raised from OnItemAdded after every diagram item addition, pastes included.
        /// </summary>
        public event EventHandler<DiagramItemAddedEventArgs> ItemAdded;

        public event EventHandler<NodeChangedEventArgs> NodeChanged;

        /// <summary>
        /// Raised for every property-grid value change, before IsDirtyFlow is set.
        /// </summary>
        public event EventHandler<Syncfusion.Windows.PropertyGrid.ValueChangedEventArgs> PropgridUpdated;

        /// <summary>
        /// Creates a StepConnector between two shapes and adds it to the diagram. Its ID is
        /// step["id"] when that is present and non-empty, otherwise a new GUID; a given step
        /// lacking an id keeps lacking it until Get_steps writes one. With no step, a minimal one
        /// holding only the id is made. Example: a step with id "" gets a fresh GUID as the
        /// connector ID while its id entry stays empty for now.
        /// </summary>
        public StepConnector Add_connector(object source, object target, string text = "", Dictionary<string, object> step = null)
        {
            string id = Guid.NewGuid().ToString();
            if (step != null && step.ContainsKey("id"))
                if (step["id"].ToString().Length > 0)
                    id = step["id"].ToString();

            if (step == null)
                step = new Dictionary<string, object>() { { "id", id } };

            var d_con = Connector(text);
            d_con.ID = id;

            if (d_con.Annotations != null)
            {
                // Annotation text is forced to black; connectors made by Connector carry one
                // annotation holding the label text.
                foreach (IAnnotation annotation in (IEnumerable<IAnnotation>)d_con.Annotations)
                    annotation.Foreground = new SolidColorBrush(Colors.Black);
            }

            d_con.SourceNode = source;
            d_con.TargetNode = target;

            d_con.step = step;

            // Style is applied before the connector joins the collection, so it appears with the
            // default line and arrow head from the start.
            Set_connector_style(d_con);
            // The handler is attached after the ends are set, so these first assignments don't
            // reach Conn_PropertyChanged; the step already holds the ids from the caller.
            d_con.PropertyChanged += Conn_PropertyChanged;

            (DiagramMain.Connectors as ConnectorCollection)?.Add(d_con);

            return d_con;
        }

        /// <summary>
        /// Builds and adds the shape for one step dictionary, which becomes the shape's step as is.
        /// The step must contain IsStart, type and id, or the lookups throw. A step with IsStart
        /// true becomes a start event at (70, 213) whatever shapeType says, a step named end in any
        /// case becomes an end event, and everything else uses shapeType, which must be one of
        /// Shape's cases or Shape returns null.
        /// </summary>
        public StepShape Add_shape(string shapeType, string text, Dictionary<string, object> step)
        {
            IsDirtyFlow = true;
            StepShape node = null;

            // A null name becomes an empty string so the ToString calls below don't fail on it.
            if (step.ContainsKey("name"))
                if (step["name"] == null)
                    step["name"] = "";

            if (Convert.ToBoolean(step["IsStart"]))
            {
                node = Shape("start", "");
                node.OffsetX = 70;
                node.OffsetY = 213;
            }
            else
            {
                if (step.ContainsKey("name") && node == null)
                {
                    node = step["name"].ToString()?.ToLower() == "end" ? Shape("end", "") : Shape(shapeType.ToLower(), text);
                }
                else
                {
                    if (node == null)
                        node = Shape(shapeType.ToLower(), text);
                }
            }

            // Breakpoints keep the Breakpoint style that Shape already set; the comparison is
            // case-sensitive. A step whose type is exactly disabled gets the disabled style
            // instead of the normal one.
            if (shapeType != "breakpoint")
            {
                if (step["type"].ToString() == "disabled")
                    Set_shape_disabled_style(node);
                else
                    Set_shape_style(node);
            }

            (DiagramMain.Nodes as NodeCollection)?.Add(node);

            // ID takes the step's id object as is, so it may hold a string or a Guid; the lookups
            // compare through Convert.ToString.
            node.ID = step["id"];
            node.step = step;
            // Subscribed only after step is attached, because Shp_PropertyChanged reads it.
            node.PropertyChanged += Shp_PropertyChanged;

            // Guarantees a name entry for later readers such as Shp_PropertyChanged,
            // Step_to_propgrid and Get_steps.
            if (!node.step.ContainsKey("name"))
                node.step.Add("name", "");
            node.step["name"] = step["name"];

            return node;
        }

        /// <summary>
        /// On any property change of an ordinary step shape (IsStart false, not named end, type
        /// without gateway), copies the first annotation's text into step name, so editing the
        /// label on the canvas renames the step. Any failure, such as a missing key or a shape
        /// without annotations, is ignored.
        /// </summary>
        private void Shp_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                {
                    if (Convert.ToBoolean(((StepShape)sender).step["IsStart"]) == false && ((StepShape)sender).step["name"].ToString().ToLower() != "end" && ((StepShape)sender).step["type"].ToString().ToLower().Contains("gateway") == false)

                        ((StepShape)sender).step["name"] = ((AnnotationCollection)((StepShape)sender).Annotations)[0].Content;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Adds a start event with a fresh GUID id and name start; Add_shape places it at (70,
        /// 213).
        /// </summary>
        public StepShape Add_start()
        {
            var step = new Dictionary<string, object>() { { "IsStart", true },
                    { "id", Guid.NewGuid().ToString() },
                    { "type", "shape" },
                    { "name", "start" } };
            return Add_shape("shape", "", step);
        }

        /// <summary>
        /// Inverse of Base64Encode: Base64 text to bytes, read as UTF-8. Text that is not valid
        /// Base64 makes FromBase64String throw FormatException.
        /// </summary>
        public string Base64decode(string base64EncodedData)
        {
            var base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// UTF-8 bytes of the text as Base64; Save_diagram uses it for the JSON of all steps.
        /// </summary>
        public string Base64Encode(string plainText)
        {
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            return System.Convert.ToBase64String(plainTextBytes);
        }

        /// <summary>
        /// New sequence-flow connector with one annotation holding text; no step, ID or ends are
        /// set here, which is what Add_connector adds.
        /// </summary>
        public StepConnector Connector(string text = "")
        {
            return new StepConnector
            {
                FlowType = BpmnFlowType.SequenceFlow,
                Annotations = new AnnotationCollection()
                {
                    new AnnotationEditorViewModel()
                    {
                        Content = text
                    }
                }
            };
        }

        /// <summary>
        /// Replaces a plain ConnectorViewModel, such as those from
        /// Get_selected_connectors_to_convert, with a StepConnector between the same two shapes.
        /// The new step holds source and target ids and type connector but no id, so Add_connector
        /// gives the connector a fresh GUID. A connector missing either end is only removed.
        /// </summary>
        public void Connector_to_step_connector(ConnectorViewModel conn)
        {
            if (conn.SourceNode != null && conn.TargetNode != null)
            {
                var step = new Dictionary<string, object>() { { "source", conn.SourceNodeID }, { "target", conn.TargetNodeID }, { "type", "connector" } };
                Add_connector(conn.SourceNode, conn.TargetNode, "", step);
            }
            // Removal comes after the replacement is added, so the connector collection changes
            // twice and CorrectVariables runs for each change.
            Cc.Remove(conn);
        }

        /// <summary>
        /// Walks the flow from the start shape along the first outgoing connector of each shape,
        /// then rewrites each step's class value against the output variables of the steps listed
        /// before it. The walk stops at a connector without target, at a shape with no outgoing
        /// connector, or on reaching a shape already listed, so loops end. The start shape itself
        /// is not listed. Any exception ends the whole method silently.
        /// </summary>
        public void CorrectVariables()
        {
            try
            {
                List<string> items = new List<string>(); //class
                List<string> vars = new List<string>(); //output_variable

                List<StepShape> orderedShapes = new List<StepShape>();
                var beginStep = Get_start();
                var connectorStep = Get_connector_by_source(beginStep);
                while (connectorStep != null)
                {
                    if (connectorStep.TargetNode != null)
                    {
                        beginStep = Get_shape_by_id(((StepShape)connectorStep.TargetNode).ID.ToString());
                        if (!orderedShapes.Contains(Get_shape_by_id(((StepShape)connectorStep.TargetNode).ID.ToString())))
                            orderedShapes.Add(Get_shape_by_id(((StepShape)connectorStep.TargetNode).ID.ToString()));
                        else
                            break;
                        connectorStep = Get_connector_by_source(beginStep);
                    }
                    else
                        break;
                }

                foreach (StepShape step in orderedShapes)
                {
                    string output_variable = "";

                    // Either spelling of the key counts; the lowercase one wins when both exist.
                    if (step.step.ContainsKey("output_variable") || step.step.ContainsKey("Output_variable"))
                    {
                        if (step.step.ContainsKey("output_variable"))
                        {
                            vars.Add(step.step["output_variable"].ToString());
                            output_variable = step.step["output_variable"].ToString();
                        }
                        else
                        {
                            vars.Add(step.step["Output_variable"].ToString());
                            output_variable = step.step["Output_variable"].ToString();
                        }
                    }

                    // entry is the class value unless it names the step's own output variable once
                    // percent signs are dropped and case is ignored; when both spellings qualify,
                    // the Class spelling is the one kept.
                    if (step.step.ContainsKey("class") || step.step.ContainsKey("Class"))
                    {
                        string entry = "";
                        if (step.step.ContainsKey("class"))
                            if (output_variable.ToLower().Replace("%", "") != step.step["class"].ToString().ToLower())
                            {
                                items.Add(step.step["class"].ToString());
                                entry = step.step["class"].ToString();
                            }

                        if (step.step.ContainsKey("Class"))
                            if (output_variable.ToLower().Replace("%", "") != step.step["Class"].ToString().ToLower())
                            {
                                items.Add(step.step["Class"].ToString());
                                entry = step.step["Class"].ToString();
                            }

                        // Example: an earlier step has output_variable %obj%. A later class obj is
                        // not in vars, so it is set to obj, then vars holds %obj%, so it becomes
                        // %obj%. A class %obj% is already in vars and stays as it is. A class
                        // %foo% with no earlier producer becomes foo.
                        if (entry.Length > 0)
                        {
                            if (!vars.Contains(entry))
                            {
                                // The rewrite goes to the lowercase key whenever it exists, even
                                // when entry came from Class.
                                if (step.step.ContainsKey("class"))
                                    step.step["class"] = entry.Replace("%", "");
                                else
                                    step.step["Class"] = entry.Replace("%", "");
                            }
                            if (vars.Contains("%" + entry + "%"))
                            {
                                if (step.step.ContainsKey("class"))
                                {
                                    if (entry != null)
                                        step.step["class"] = "%" + entry + "%";
                                }
                                else
                                {
                                    if (entry != null)
                                        step.step["Class"] = "%" + entry + "%";
                                }
                            }
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Draws a list of step dictionaries in two passes: every shape first, then every
        /// connector, because connectors find their ends by id through Get_shape_by_id. Each step
        /// runs in its own try, so a step with a missing key or a bad value is skipped without
        /// stopping the rest. With selectelements every created item is also selected.
        /// </summary>
        public void Draw_flow(List<Dictionary<string, object>> steps, bool selectelements = false)
        {
            // node holds the most recently created shape; the geometry block at the end of the
            // loop applies the step's saved node values to it.
            StepShape node = null;
            foreach (Dictionary<string, object> step in steps)
            {
                try
                {
                    // An information entry only sets Information and is never drawn.
                    if (step.ContainsKey("information"))
                    {
                        Information = step["information"].ToString();
                        continue;
                    }

                    // A start step with no name key and value start becomes the start event; the
                    // nested ifs pass over any step lacking value.
                    if (Convert.ToBoolean(step["IsStart"]) && !step.ContainsKey("name"))
                    if (step.ContainsKey("value"))
                    if (step["value"].ToString().ToLower() == "start")
                    {
                        start = Add_shape("start", "", step);
                        if (selectelements)
                            start.IsSelected = true;

                        node = start;
                    }

                    // Start steps named start, named empty, or labelled start become the start
                    // event; label is read only when name is neither, and is then required. Any
                    // other start step goes to Add_shape as a task, but Add_shape still makes a
                    // start event at (70, 213) because IsStart is true.
                    if (Convert.ToBoolean(step["IsStart"]) && (step.ContainsKey("label") || step.ContainsKey("name")))
                    {
                        if (step["name"].ToString().ToLower() == "start" || step["name"].ToString().ToLower() == "" || step["label"].ToString().ToLower() == "start")
                        {
                            start = Add_shape("start", "", step);
                            if (selectelements)
                                start.IsSelected = true;
                            node = start;
                        }
                        else
                        {
                            var desc = step["name"].ToString();
                            if (!String.IsNullOrEmpty(desc))
                            {
                                var s = Add_shape("task", desc, step);
                                if (selectelements)
                                    s.IsSelected = true;

                                node = s;
                            }
                        }
                    }
                    else if (step["type"].ToString()?.ToLower() == "exclusive gateway")
                    {
                        var gw = Add_shape("exclusive gateway", "", step);
                        if (gw.step["name"] == null || gw.step["name"] == "")
                            gw.step["name"] = gw.Name;
                        if (selectelements)
                            gw.IsSelected = true;

                        node = gw;
                    }
                    else if (step["type"].ToString()?.ToLower() == "parallel gateway")
                    {
                        var gw = Add_shape("parallel gateway", "", step);
                        if (gw.step["name"] == null || gw.step["name"] == "")
                            gw.step["name"] = gw.Name;
                        if (selectelements)
                            gw.IsSelected = true;

                        node = gw;
                    }
                    else if (step["name"].ToString()?.ToLower() == "end")
                    {
                        var s = Add_shape("end", "", step);
                        if (selectelements)
                            s.IsSelected = true;

                        node = s;
                    }
                    else
                    {
                        // Steps with a function key are tasks unless the function is
                        // set_breakpoint, which draws the small breakpoint shape; the cast needs
                        // function to be a string. Here and below, a step with an empty name
                        // creates no shape.
                        if (step.ContainsKey("function"))
                        {
                            if ((string)step["function"] == "set_breakpoint")
                            {
                                var s = Add_shape("breakpoint", "", step);
                                if (selectelements)
                                    s.IsSelected = true;

                                node = s;
                            }
                            else
                            {
                                var desc = step["name"].ToString();
                                if (!String.IsNullOrEmpty(desc))
                                {
                                    var s = Add_shape("task", desc, step);
                                    if (selectelements)
                                        s.IsSelected = true;

                                    node = s;
                                }
                            }
                        }
                        else
                        {
                            var desc = step["name"].ToString();
                            if (!String.IsNullOrEmpty(desc))
                            {
                                var s = Add_shape("task", desc, step);
                                if (selectelements)
                                    s.IsSelected = true;

                                node = s;
                            }
                        }
                    }

                    // Restores the geometry Get_steps saved through StepShape.Node; a step without
                    // node keeps what Add_shape and Shape set.
                    if (node != null)
                    {
                        if (step.ContainsKey("node"))
                        {
                            var attrib = step["node"] as Dictionary<string, object>;
                            // Json.NET reads a whole number such as 70 as a long, so the values are
                            // converted rather than cast.
                            node.OffsetX = Convert.ToDouble(attrib["offsetx"]);
                            node.OffsetY = Convert.ToDouble(attrib["offsety"]);
                            node.RotateAngle = Convert.ToDouble(attrib["rotateangle"]);
                            node.UnitWidth = Convert.ToDouble(attrib["unitwidth"]);
                            node.UnitHeight = Convert.ToDouble(attrib["unitheight"]);
                            node.ZIndex = Convert.ToInt32(attrib["zindex"]);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach (Dictionary<string, object> step in steps)
            {
                try
                {
                    // Second pass: only steps of type connector. Ends are looked up by id, and an
                    // id that matches no shape gives a null end.
                    if (step["type"].ToString()?.ToLower() == "connector")
                    {
                        string text = "";
                        try
                        {
                            // value is optional; a missing key or null value leaves the label
                            // empty.
                            text = step["value"].ToString();
                        }
                        catch { }
                        var source = Get_shape_by_id(step["source"].ToString());
                        var target = Get_shape_by_id(step["target"].ToString());
                        var conn = Add_connector(source, target, text, step);
                        
                        // segments holds the JSON text Get_steps wrote from conn.Segments; it is
                        // read back as OrthogonalSegment objects and set as the connector's
                        // segments.
                        if (step.ContainsKey("segments"))
                        {
                            var segs = new ObservableCollection<IConnectorSegment>();
                            foreach (var seg in JsonConvert.DeserializeObject<List<OrthogonalSegment>>(step["segments"].ToString()))
                            {
                                segs.Add(seg);
                            }
                            conn.Segments = segs;
                        }

                        if (selectelements)
                            conn.IsSelected = true;

                        var s_conn = Get_connector_by_id((string)step["id"]);
                        if (s_conn != null)
                        {
                            var attrib = step["node"] as Dictionary<string, object>;
                            s_conn.SourcePoint = (Point)attrib["sourcepoint"];
                            s_conn.TargetPoint = (Point)attrib["targetpoint"];
                            s_conn.SourcePort = (IPort)attrib["sourceport"];
                            s_conn.TargetPort = (IPort)attrib["targetport"];
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Linear search returning the first connector whose ID as text equals id, or null. The
        /// foreach casts each connector to StepConnector.
        /// </summary>
        public StepConnector Get_connector_by_id(string id)
        {
            foreach (StepConnector conn in (IEnumerable)DiagramMain.Connectors)
                if (Convert.ToString(conn.ID) == id)
                    return conn;
            return null;
        }

        /// <summary>
        /// Returns the first connector leaving shape, compared by reference, or null. Later
        /// outgoing connectors are ignored, which is why CorrectVariables follows one branch only.
        /// </summary>
        public StepConnector Get_connector_by_source(StepShape shape)
        {
            foreach (StepConnector conn in (IEnumerable)DiagramMain.Connectors)
                if (conn.SourceNode == shape)
                    return conn;
            return null;
        }

        /// <summary>
        /// All connectors leaving shape, matched on the source shape's ID; connectors with no
        /// source are skipped.
        /// </summary>
        public List<StepConnector> Get_connectors_by_source(StepShape shape)
        {
            var result = new List<StepConnector>();
            foreach (StepConnector conn in (IEnumerable)DiagramMain.Connectors)
                if (conn.SourceNode != null)
                    if (((StepShape)conn.SourceNode).ID == shape.ID)
                        result.Add(conn);
            return result;
        }

        /// <summary>
        /// All connectors arriving at shape, matched on the target shape's ID; connectors with no
        /// target are skipped.
        /// </summary>
        public List<StepConnector> Get_connectors_by_Target(StepShape shape)
        {
            var result = new List<StepConnector>();
            foreach (StepConnector conn in (IEnumerable)DiagramMain.Connectors)
                if (conn.TargetNode != null)
                    if (((StepShape)conn.TargetNode).ID == shape.ID)
                        result.Add(conn);
            return result;
        }

        /// <summary>
        /// Shapes reached by the outgoing connectors of shape, found through each connector's step
        /// target id rather than TargetNode, so it relies on that id being kept current. An id that
        /// matches no shape adds null to the list.
        /// </summary>
        public List<StepShape> Get_next_steps(StepShape shape)
        {
            var cons = Get_connectors_by_source(shape);
            List<StepShape> list = new List<StepShape>();
            foreach (StepConnector con in cons)
                list.Add(Get_shape_by_id(con.step["target"].ToString()));
            return list;
        }

        /// <summary>
        /// Same walk as Get_steps_in_right_sequence but keeps only selected shapes, then appends
        /// the steps of every selected StepConnector. Unselected shapes are still walked through,
        /// so a selected shape behind an unselected one is found. A start shape must exist.
        /// </summary>
        public List<Dictionary<string, object>> Get_selected_blocks_in_right_sequence()
        {
            var steps = new List<Dictionary<string, object>>();
            var beginstep = Get_start();
            if (beginstep.IsSelected)
                steps.Add(beginstep.step);

            var nexts = Get_next_steps(beginstep);
            // Nc.Count rounds are enough to reach every shape, since a path through distinct
            // shapes can't be longer; each round replaces nexts with all successors of the current
            // level.
            var count = Nc.Count;
            for (var x = 0; x < count; x++)
            {
                var temp_nexts = new List<StepShape>();
                for (int i = 0; i < nexts.Count; i++)
                {
                    StepShape nextstep = nexts[i];
                    if (!steps.Contains(nextstep.step) && nextstep.IsSelected)
                        steps.Add(nextstep.step);
                    temp_nexts = temp_nexts.Concat(Get_next_steps(nextstep)).ToList();
                }
                nexts = temp_nexts;
            }

            var conns = Get_selected_connectors();
            foreach (var conn in conns)
                steps.Add(conn.step);
            return steps;
        }

        /// <summary>
        /// First selected connector of any kind in collection order, or null.
        /// </summary>
        public ConnectorViewModel Get_selected_connector()
        {
            List<ConnectorViewModel> sels = new List<ConnectorViewModel>();
            foreach (ConnectorViewModel conn in (IEnumerable)DiagramMain.Connectors)
                if (conn.IsSelected)
                    sels.Add(conn);

            if (sels.Count > 0)
                return sels[0];
            else
                return null;
        }

        /// <summary>
        /// Exact type match: only StepConnector itself is returned, never a plain
        /// ConnectorViewModel or a subclass.
        /// </summary>
        public List<StepConnector> Get_selected_connectors()
        {
            List<StepConnector> sels = new List<StepConnector>();
            foreach (var c in Cc)
            {
                if (c.GetType() == typeof(StepConnector))
                    if (((ConnectorViewModel)c).IsSelected)
                        sels.Add(c as StepConnector);
            }
            return sels;
        }

        /// <summary>
        /// Counterpart of Get_selected_connectors: selected connectors whose type is exactly
        /// ConnectorViewModel, the ones Connector_to_step_connector can turn into StepConnectors.
        /// </summary>
        public List<ConnectorViewModel> Get_selected_connectors_to_convert()
        {
            List<ConnectorViewModel> sels = new List<ConnectorViewModel>();
            foreach (var c in Cc)
            {
                if (c.GetType() == typeof(ConnectorViewModel))
                    if (((ConnectorViewModel)c).IsSelected)
                        sels.Add(c as ConnectorViewModel);
            }
            return sels;
        }

        /// <summary>
        /// First selected shape in collection order, or null.
        /// </summary>
        public StepShape Get_selected_shape()
        {
            List<StepShape> sels = new List<StepShape>();
            foreach (StepShape shape in (IEnumerable)DiagramMain.Nodes)
                if (shape.IsSelected)
                    sels.Add(shape);

            if (sels.Count > 0)
                return sels[0];
            else
                return null;
        }

        /// <summary>
        /// Returns null, not an empty list, when no shape is selected, so callers must check for
        /// null.
        /// </summary>
        public List<StepShape> Get_selected_shapes()
        {
            List<StepShape> sels = new List<StepShape>();
            foreach (StepShape shape in (IEnumerable)DiagramMain.Nodes)
                if (shape.IsSelected)
                    sels.Add(shape);

            if (sels.Count > 0)
                return sels;
            else
                return null;
        }

        /// <summary>
        /// Compares through Convert.ToString because ID may hold a string or a Guid; returns the
        /// first match or null.
        /// </summary>
        public StepShape Get_shape_by_id(string id)
        {
            foreach (StepShape node in (IEnumerable)DiagramMain.Nodes)
                if (Convert.ToString(node.ID) == id)
                    return node;
            return null;
        }

        /// <summary>
        /// Returns the first node whose step has a true IsStart and caches it in start. Nodes with
        /// a null step are skipped; a step without an IsStart key makes the lookup throw.
        /// </summary>
        public StepShape Get_start()
        {
            foreach (StepShape node in (IEnumerable)DiagramMain.Nodes)
                if (node.step != null)
                {
                    if (Convert.ToBoolean(node.step["IsStart"]))
                    {
                        start = node;
                        return node;
                    }
                }
            return null;
        }

        /// <summary>
        /// Collects the step dictionaries of all shapes and connectors after writing current state
        /// into them, so it changes the steps and callers receive the same objects the shapes hold.
        /// Shapes whose step has no type key, or has an information key, are left out.
        /// </summary>
        public List<Dictionary<string, object>> Get_steps()
        {
            List<Dictionary<string, object>> blocks = new List<Dictionary<string, object>>();

            foreach (StepShape node in (IEnumerable)DiagramMain.Nodes)
            {
                if (node.step.ContainsKey("type"))
                {
                    if (!node.step.ContainsKey("information"))
                    {
                        // node is removed and re-added so it always holds this call's geometry;
                        // Dictionary.Add would throw if the key were still present.
                        if (node.step.ContainsKey("node"))
                            node.step.Remove("node");

                        // An empty name falls back to the shape's Name, such as task or exclusive
                        // gateway.
                        if (node.step.ContainsKey("name"))
                            if (node.step["name"] == "" || node.step["name"] == null)
                                node.step["name"] = node.Name;
                        node.step.Add("node", node.Node());

                        blocks.Add(node.step);
                    }
                }
            }

            foreach (StepConnector conn in (IEnumerable)DiagramMain.Connectors)
            {
                if (conn.step != null)
                {
                    // Segments are stored as JSON text, which Draw_flow parses back into
                    // orthogonal segments.
                    var segs = JsonConvert.SerializeObject(conn.Segments);
                    conn.step["segments"] = segs;

                    // id, source and target are overwritten from the live connector, so ends that
                    // were dragged to other shapes are saved; a missing end is stored as an empty
                    // string.
                    if (!conn.step.ContainsKey("id"))
                        conn.step.Add("id", conn.ID.ToString());
                    else
                        conn.step["id"] = conn.ID.ToString();

                    if (conn.step != null)
                    {
                        if (!conn.step.ContainsKey("source"))
                        {
                            conn.step.Add("source", ((StepShape)conn.SourceNode)?.ID.ToString() ?? "");
                        }
                        else
                        {
                            if (conn.SourceNode != null)
                                conn.step["source"] = ((StepShape)conn.SourceNode).ID.ToString();
                            else
                                conn.step["source"] = "";
                        }

                        if (!conn.step.ContainsKey("target"))
                        {
                            conn.step.Add("target", ((StepShape)conn.TargetNode)?.ID.ToString() ?? "");
                        }
                        else
                        {
                            if (conn.TargetNode != null)
                                conn.step["target"] = ((StepShape)conn.TargetNode).ID.ToString();
                            else
                                conn.step["target"] = "";
                        }

                        // Connectors keep no node entry; their routing travels in segments.
                        if (conn.step.ContainsKey("node"))
                            conn.step.Remove("node");

                        // The last non-empty annotation text becomes value; the cast needs each
                        // annotation to be an AnnotationEditorViewModel. An empty label leaves any
                        // earlier value in place.
                        if (conn.Annotations != null)
                        {
                            //set text
                            foreach (AnnotationEditorViewModel ann in (IEnumerable<IAnnotation>)conn.Annotations)
                            {
                                string text = (string)ann.Content;
                                if (text.Length > 0)
                                    conn.step["value"] = text;
                            }
                        }
                        if (conn.step.ContainsKey("name"))
                            if (conn.step["name"] == null)
                                conn.step["name"] = "";
                        blocks.Add(conn.step);
                    }
                }
                else
                {
                    // A connector without a step is saved as a new dictionary holding the whole
                    // connector serialized as JSON under connector, plus type, id and the ids of
                    // its ends; without an ID it gets a fresh GUID.
                    var conn_dict = new Dictionary<string, object>() { { "type", "connector" } };

                    if (conn.ID != null)
                        conn_dict["id"] = conn.ID.ToString();
                    else
                        conn_dict["id"] = Guid.NewGuid().ToString();

                    conn_dict["connector"] = JsonConvert.SerializeObject(conn);
                    if (conn.SourceNode != null)
                        conn_dict["source"] = ((StepShape)conn.SourceNode).ID.ToString();
                    if (conn.TargetNode != null)
                        conn_dict["target"] = ((StepShape)conn.TargetNode).ID.ToString();

                    blocks.Add(conn_dict);
                }
            }

            return blocks;
        }

        /// <summary>
        /// All shape steps in breadth-first order from the start, each once. Example: start to A, A
        /// to B and C. Round 0 adds A and queues B and C; round 1 adds B and C and queues nothing.
        /// Connectors are not included. A start shape must exist.
        /// </summary>
        public List<Dictionary<string, object>> Get_steps_in_right_sequence()
        {
            var steps = new List<Dictionary<string, object>>();
            var beginstep = Get_start();
            steps.Add(beginstep.step);

            var nexts = Get_next_steps(beginstep);
            var count = Nc.Count;
            for (var x = 0; x < count; x++)
            {
                var temp_nexts = new List<StepShape>();
                for (int i = 0; i < nexts.Count; i++)
                {
                    StepShape nextstep = nexts[i];
                    if (!steps.Contains(nextstep.step))
                        steps.Add(nextstep.step);
                    temp_nexts = temp_nexts.Concat(Get_next_steps(nextstep)).ToList();
                }
                nexts = temp_nexts;
            }
            return steps;
        }

        /// <summary>
        /// Lists distinct %name% variables found at the start of any string value in any step. It
        /// calls Get_steps, so it also refreshes the stored geometry and connector fields. Example:
        /// %row%.name yields %row%; %a.b% is dropped for its dot and %list[0]% for its bracket; a
        /// lone % has no second % and is skipped.
        /// </summary>
        public List<string> Get_variables()
        {
            List<string> vars = new List<string>();
            var block = Get_steps();
            try
            {
                foreach (var b in block)
                {
                    foreach (var item in b)
                    {
                        if (item.Value is string)
                        {
                            if (((string)item.Value).StartsWith("%") && ((string)item.Value).IndexOf("%", 1) > 0)
                            {
                                var l = item.Value.ToString();
                                // Substring(start, length) uses the second '%' index as a length.
                                // That is only correct because the first '%' is at index 0. For
                                // "%abc%" it takes "%abc" and then appends "%". A value with no
                                // second '%' is skipped above.
                                l = l.Substring(l.IndexOf("%"), l.IndexOf("%", l.IndexOf("%") + 1)) + "%";
                                if (!l.Contains("[") && !l.Contains("."))
                                    vars.Add(l);
                            }
                        }
                    }
                }
            }
            catch { }
            return vars.Distinct().ToList();
        }

        /// <summary>
        /// Centre of the diagram's editable area, also stored in Middle.
        /// </summary>
        public Point GetMiddle()
        {
            Middle = new Point()
            {
                X = DiagramMain.ScrollSettings.EditableArea.Width / 2,
                Y = DiagramMain.ScrollSettings.EditableArea.Height / 2
            };
            return Middle;
        }

        /// <summary>
        /// Unlike Get_start, casts IsStart straight to bool, so every node needs a step whose
        /// IsStart is a boxed bool; a node that fails this makes the method throw.
        /// </summary>
        public bool HasStart()
        {
            foreach (StepShape node in (IEnumerable)DiagramMain.Nodes)
                if ((bool)node.step["IsStart"]) return true;
            return false;
        }

        /// <summary>
        /// Each array element must be a JSON object; each becomes one step dictionary through
        /// Jobject_to_object.
        /// </summary>
        public List<Dictionary<string, object>> Jarray_to_object(JArray attr)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (JToken attrib in attr)
            {
                Dictionary<string, object> dict = Jobject_to_object(attrib as JObject);
                list.Add(dict);
            }
            return list;
        }

        /// <summary>
        /// Reverses Save_diagram: skips the header, reads the Base64 string, decodes it to UTF-8
        /// JSON and turns its top-level array into step dictionaries. Nested objects come back as
        /// dictionaries, as Draw_flow expects for node.
        /// </summary>
        public List<Dictionary<string, object>> Load_diagram(string filename)
        {
            using FileStream writer = File.Open(filename, FileMode.Open);

            // stored layout: 17 byte stream header, record type, object id, length-prefixed string
            BinaryReader reader = new BinaryReader(writer, Encoding.UTF8, true);
            reader.ReadBytes(17);
            reader.ReadByte();
            reader.ReadInt32();
            // ReadString reads the 7-bit length prefix that BinaryWriter.Write(string) writes, so
            // both sides must use the same encoding, UTF-8 here.
            var encoded = reader.ReadString();
            var decoded = Base64decode(encoded);

            // JSON whose top level is not an array gives null here, and the conversion below then
            // fails.
            JArray arr = JsonConvert.DeserializeObject(decoded) as JArray;
            List<Dictionary<string, object>> steps = Jarray_to_object(arr);

            writer.Flush();
            writer.Close();
            writer.Dispose();

            return steps;
        }

        /// <summary>
        /// Places the start shape at the centre of the editable area; a start shape must exist.
        /// </summary>
        public void Move_start_to_middle()
        {
            Middle = GetMiddle();
            var start = Get_start();
            start.OffsetX = Middle.X;
            start.OffsetY = Middle.Y;
        }

        public bool PropertyExist(Dictionary<string, object> obj, string property)
        {
            return obj.ContainsKey(property);
        }

        /// <summary>
        /// Removal raises Cc_CollectionChanged, which reruns CorrectVariables.
        /// </summary>
        public void Remove_connector(StepConnector stepConn)
        {
            Cc.Remove(stepConn);
        }

        /// <summary>
        /// Lowercase directories tied to the flow: the Development and Production settings when
        /// non-empty, then the folder of every module path that contains a backslash. Example:
        /// module C:\Bots\lib\mail.py adds c:\bots\lib. Modules without a backslash add nothing,
        /// and a module folder already listed is not repeated. It calls Get_steps, with its side
        /// effects on the steps.
        /// </summary>
        public List<string> GetDirsFromFlow()
        {
            List<string> lst = new List<string>();

            if (Properties.Settings.Default.Development.Length > 0)
                lst.Add(Properties.Settings.Default.Development.ToLower());
            if (Properties.Settings.Default.Production.Length > 0)
                lst.Add(Properties.Settings.Default.Production.ToLower());

            var steps = Get_steps();
            foreach (var stp in steps)
                if (stp.ContainsKey("module"))
                {
                    var md = stp["module"].ToString().ToLower();
                    if (md.Contains("\\"))
                    {
                        var dir = string.Join("\\", md.Split("\\").Take(md.Split("\\").Length - 1));
                        if (!lst.Contains(dir.ToLower()))
                            lst.Add(dir.ToLower());
                    }
                }
            return lst;
        }

        /// <summary>
        /// Puts ShapeStyle back on every shape whose type is not disabled and the Defaultline
        /// segment style on every connector; each node must be a StepShape and each connector a
        /// StepConnector for the casts. For connectors only the segment decorator style is reset.
        /// </summary>
        public void Reset_styles()
        {
            foreach (NodeViewModel node in Nc)
            {
                StepShape step = (StepShape)node;
                if (step.step["type"].ToString() != "disabled")
                {
                    step.ShapeStyle = null;
                    step.ShapeStyle = Application.Current.Resources["ShapeStyle"] as Style;
                }
            }

            foreach (ConnectorViewModel conn in (ConnectorCollection)DiagramMain.Connectors)
            {
                StepConnector conn_ = (StepConnector)conn;
                conn_.SegmentDecoratorStyle = null;
                conn_.SegmentDecoratorStyle = Application.Current.Resources["Defaultline"] as Style;
            }
        }

        /// <summary>
        /// Writes Get_steps, plus an information step when Information is not empty, as JSON,
        /// Base64-encodes it and stores it in the binary layout Load_diagram reads.
        /// </summary>
        public void Save_diagram(string filename)
        {
            var steps = Get_steps();

            if (Information.Length > 0)
            {
                var temp = new Dictionary<string, object>() { { "information", Information } };
                temp.Add("type", "information");
                temp.Add("id", "information");

                steps.Add(temp);
            }

            string jsonString = JsonConvert.SerializeObject(steps);

            string encodedsteps = Base64Encode(jsonString);

            FileStream file = File.OpenWrite(filename);

            // stored layout: 17 byte stream header, record type, object id, length-prefixed string, end marker
            BinaryWriter bw = new BinaryWriter(file, Encoding.UTF8, true);
            // The header is one byte and four Int32 values, 1 + 4 × 4 = 17 bytes, which
            // Load_diagram skips; the record type 6 and object id 1 that follow match its ReadByte
            // and ReadInt32.
            bw.Write((byte)0);
            bw.Write(1);
            bw.Write(-1);
            bw.Write(1);
            bw.Write(0);
            bw.Write((byte)6);
            bw.Write(1);
            // Write(string) adds the length prefix ReadString expects; Load_diagram stops after
            // this string and never reads the closing byte 11.
            bw.Write(encodedsteps);
            bw.Write((byte)11);
            bw.Flush();
            file.Flush();

            file.Close();
            file.Dispose();
        }

        /// <summary>
        /// Clears and then sets the line, arrow-head and segment styles from application resources:
        /// Defaultline with the ClosedSharp arrow in ShapeStyle, or with red set the Redline line
        /// and the Breakpoint arrow style. A null connector is ignored; a missing resource key
        /// leaves a null style.
        /// </summary>
        public void Set_connector_style(StepConnector conn, bool red = false)
        {
            if (conn == null)
                return;
            conn.ConnectorGeometryStyle = null;
            conn.TargetDecoratorStyle = null;
            conn.TargetDecorator = null;

            conn.SegmentDecoratorStyle = null;

            if (red == false)
            {
                conn.ConnectorGeometryStyle = Application.Current.Resources["Defaultline"] as Style;
                conn.TargetDecoratorStyle = Application.Current.Resources["ShapeStyle"] as Style;
                conn.TargetDecorator = Application.Current.Resources["ClosedSharp"];

                conn.SegmentDecoratorStyle = Application.Current.Resources["Defaultline"] as Style;
            }
            else
            {
                conn.ConnectorGeometryStyle = Application.Current.Resources["Redline"] as Style;
                conn.TargetDecoratorStyle = Application.Current.Resources["Breakpoint"] as Style;
                conn.TargetDecorator = Application.Current.Resources["ClosedSharp"];

                conn.SegmentDecoratorStyle = Application.Current.Resources["Redline"] as Style;
            }
        }

        public void Set_shape_style(StepShape shape)
        {
            shape.ShapeStyle = Application.Current.Resources["ShapeStyle"] as Style;
        }

        /// <summary>
        /// Add_shape uses this for steps of type disabled, and Reset_styles leaves those shapes
        /// alone.
        /// </summary>
        public void Set_shape_disabled_style(StepShape shape)
        {
            shape.ShapeStyle = Application.Current.Resources["DisabledStyle"] as Style;
        }

        /// <summary>
        /// Factory for blank StepShapes by kind, case-insensitive: task and shape give the same 100
        /// by 70 activity with centred text, start and end 40 by 40 events, breakpoint an 18 by 18
        /// start event already in the Breakpoint style, and both gateways 50 by 40 with no
        /// annotation. Name is the lowercase kind. Any other kind returns null. No step or ID is
        /// set here.
        /// </summary>
        public StepShape Shape(string shape, string text)
        {
            switch (shape.ToLower())
            {
                case "task":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 70,
                            UnitWidth = 100,
                            Type = BpmnShapeType.Activity,
                            Annotations = new AnnotationCollection()
                            {
                                new AnnotationEditorViewModel()
                                {
                                    Content =text,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    TextHorizontalAlignment = TextAlignment.Center
                                }
                            }
                        };
                    }
                case "shape":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 70,
                            UnitWidth = 100,
                            Type = BpmnShapeType.Activity,
                            Annotations = new AnnotationCollection()
                            {
                                new AnnotationEditorViewModel()
                                {
                                    Content = text,
                                    HorizontalAlignment = HorizontalAlignment.Center,
                                    TextHorizontalAlignment = TextAlignment.Center
                                }
                            }
                        };
                    }
                case "start":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 40,
                            UnitWidth = 40,
                            Type = BpmnShapeType.Event,
                            EventType = EventType.Start,
                            Annotations = new AnnotationCollection()
                            {
                                new AnnotationEditorViewModel()
                                {
                                    Content = text
                                }
                            }
                        };
                    }
                case "end":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 40,
                            UnitWidth = 40,
                            Type = BpmnShapeType.Event,
                            EventType = EventType.End,
                            Annotations = new AnnotationCollection()
                            {
                                new AnnotationEditorViewModel()
                                {
                                    Content = text
                                }
                            }
                        };
                    }
                case "breakpoint":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 18,
                            UnitWidth = 18,
                            Type = BpmnShapeType.Event,
                            EventType = EventType.Start,
                            ShapeStyle = Application.Current.Resources["Breakpoint"] as Style,
                            Annotations = new AnnotationCollection()
                            {
                                new AnnotationEditorViewModel()
                                {
                                    Content =text
                                }
                            }
                        };
                    }
                case "exclusive gateway":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 40,
                            UnitWidth = 50,
                            Type = BpmnShapeType.Gateway,
                            GatewayType = GatewayType.Exclusive
                        };
                    }
                case "parallel gateway":
                    {
                        return new StepShape
                        {
                            Name = shape.ToLower(),
                            UnitHeight = 40,
                            UnitWidth = 50,
                            Type = BpmnShapeType.Gateway,
                            GatewayType = GatewayType.Parallel
                        };
                    }
            }
            return null;
        }

        /// <summary>
        /// Loads one step dictionary into the grid as its selected object and adds one item per
        /// visible key. Start steps, steps named end, types containing " gateway" and disabled
        /// steps only clear the grid. colors, when given, styles the option combo boxes;
        /// SkipComboBox turns off option lists; AutoGenerateItems is passed straight to the grid.
        /// </summary>
        public void Step_to_propgrid(Dictionary<string, object> step, PropertyGrid propgrid, FgBg colors = null, bool SkipComboBox = false, bool AutoGenerateItems = false)
        {
            if (step != null && Convert.ToBoolean(step["IsStart"]) == false && step["name"].ToString().ToLower() != "end" && step["type"].ToString().ToLower().Contains(" gateway") == false && step["type"].ToString().ToLower() != "disabled")
            {
                // Normalises values in place before display: a value wrapped in single quotes
                // loses them, so 'abc' becomes abc.
                for (int i = 0; i < step.Count; i++)
                {
                    var kv = step.ElementAt(i);
                    if (kv.Value != null)
                    {
                        if (step[kv.Key].GetType() == typeof(string))
                            step[kv.Key] = kv.Value.ToString();
                        if (kv.Value.ToString().StartsWith("'") && kv.Value.ToString().EndsWith("'"))
                            step[kv.Key] = kv.Value.ToString()?.Substring(1, kv.Value.ToString().Length - 2);
                    }
                }

                // An empty name is replaced with the Name of the shape whose id matches, so a
                // shape with that id must be on the diagram.
                if (step.ContainsKey("name"))
                    if (step["name"] == null || step["name"] == "")
                    {
                        StepShape this_shape = Get_shape_by_id(step["id"].ToString());
                        step["name"] = this_shape.Name;
                    }

                // Keys listed here, compared case-sensitively, go under the Python module
                // category.
                List<string> combo = new List<string>() { "class", "function", "module", "output_variable", "shape_description" };

                propgrid.Items?.Clear();
                propgrid.CustomEditorCollection = new CustomEditorCollection();

                // Keys hidden from the grid, compared in lowercase.
                List<string> skipItems = new List<string>() { "mxcell", "type", "label", "isstart", "row_id", "id", "node" };
                propgrid.AutoGenerateItems = AutoGenerateItems;
                propgrid.SelectedObject = null;
                propgrid.SelectedObject = step;

                // Every string-typed property gets the multi-line SfTextBoxEditor.
                CustomEditor crItems = new CustomEditor() { HasPropertyType = true, PropertyType = typeof(string) };
                crItems.Editor = new SfTextBoxEditor();
                propgrid.CustomEditorCollection.Add(crItems);

                var dictCombo = new Dictionary<string, object>();                
                // Options come from lines of shape_description that contain options:. Example: the
                // line "mode: run mode. options: fast, slow." loses its final dot, yields the
                // options fast and slow, and is keyed by its first word without the colon, mode.
                // The whole text is lowercased first, so keys and options are lowercase.
                if (step.ContainsKey("shape_description") && SkipComboBox==false)
                {
                    var lines = step["shape_description"].ToString()?.ToLower();
                    foreach (var l in lines.Split("\n"))
                    {
                        var line = l;
                        if (line.EndsWith("."))
                            line = line.Substring(0, line.Length - 1);
                        if (line.ToLower().Contains("options:"))
                        {
                            var options = line.ToLower().Split("options:")[1].Split(",").ToList();
                            options = options.Select(s => s.Trim()).ToList();
                            dictCombo.Add(line.Split(" ")[0].Replace(":", "").Trim(), options);
                        }
                    }
                }

                try
                {
                    foreach (KeyValuePair<string, object> kvp in step)
                    {
                        var shapedescription = "";
                        if (step.ContainsKey("shape_description"))
                            shapedescription = step["shape_description"] as string;

                        // Hidden keys and null values get no grid item.
                        if (!skipItems.Contains(kvp.Key.ToLower()) && kvp.Value != null)
                        {
                            PropertyGridItem item = new PropertyGridItem()
                            {
                                PropertyName = kvp.Key
                            };
                            if (kvp.Key.ToLower() == "id" || (kvp.Key.ToLower() == "name" && (kvp.Value.ToString()?.ToLower() == "end" || kvp.Value.ToString()?.ToLower() == "start")))
                                item.IsReadOnly = true;

                            if (kvp.Value != null)
                            {
                                // A value whose text is true or false in any case gets the
                                // True/False combo on this item.
                                if (kvp.Value.ToString()?.ToLower() == "true" || kvp.Value.ToString()?.ToLower() == "false")
                                    item.Editor = new TrueFalseEditor();

                                // A key with parsed options gets its own ComboEditor bound to that
                                // property name, built with a fresh ComboBoxAdv.
                                if (dictCombo.ContainsKey(kvp.Key.ToLower()) && SkipComboBox == false)
                                {
                                    List<string> options = dictCombo[kvp.Key.ToLower()] as List<string>;
                                    CustomEditor cr = new CustomEditor();
                                    var cmb = new ComboEditor() { comboEdit = new ComboBoxAdv() };

                                    // colors sets foreground and background through a style and
                                    // overrides the system window and highlight brushes in the
                                    // combo's own resources, which colour its drop-down and
                                    // selected item.
                                    if (colors != null)
                                    {
                                        cmb.comboEdit.Style = null;                                        
                                        var _s = new Style(typeof(ComboBoxAdv));
                                        _s.Setters.Add(new Setter(ComboBoxAdv.ForegroundProperty, colors.ForeGround));
                                        _s.Setters.Add(new Setter(ComboBoxAdv.BackgroundProperty, colors.BackGround));

                                        cmb.comboEdit.Resources.Add(SystemColors.WindowBrushKey, colors.BackGround);
                                        cmb.comboEdit.FocusVisualStyle = _s;
                                        cmb.comboEdit.Resources.Add(SystemColors.HighlightBrushKey, colors.Highlight); //selection Background;
                                        cmb.comboEdit.Style = _s;
                                        
                                    }
                                    cmb.comboEdit.ItemsSource = options;                                    
                                    cr.Editor = cmb; 
                                    cr.Properties.Add(kvp.Key);
                                    if (!propgrid.CustomEditorCollection.Contains(cr))
                                        propgrid.CustomEditorCollection.Add(cr);
                                }
                            }

                            // The five module keys go under Python module; node, label, id and
                            // name under Shape; everything else under Input arguments.
                            if (combo.Contains(kvp.Key))
                                item.CategoryName = "Python module";
                            else if (kvp.Key.ToLower() == "node" || kvp.Key.ToLower() == "label" || kvp.Key.ToLower() == "id" || kvp.Key.ToLower() == "name")
                                item.CategoryName = "Shape";
                            else
                                item.CategoryName = "Input arguments";

                            // Fixed descriptions for the standard keys; the class text differs
                            // when the value is wrapped in percent signs, marking an object made
                            // by an earlier step.
                            switch (kvp.Key.ToLower())
                            {
                                case "class":
                                    {
                                        if (step[kvp.Key].ToString().StartsWith("%") && step[kvp.Key].ToString().EndsWith("%"))
                                            item.Description = "The class object that was generated in a previous step.";
                                        else
                                            item.Description = "The classname of the function to call.";
                                        break;
                                    }
                                case "function":
                                    {
                                        item.Description = "The name of the function to call.";
                                        break;
                                    }
                                case "module":
                                    {
                                        item.Description = "The name of the module that contains the function to call.";
                                        break;
                                    }
                                case "shape_description":
                                    {
                                        item.Description = "The description of all the input fields of this step.";
                                        break;
                                    }
                                case "name":
                                    {
                                        item.Description = "The name of this step.";
                                        break;
                                    }
                                case "output_variable":
                                    {
                                        item.Description = "The name of the variable that will hold the output of this step. This variable can be used in all other steps that follow this step. The variable name must start and end with '%'.";
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }

                            // A key: entry in shape_description overrides the description with the
                            // rest of that line. Example: for key path and the text "path: file to
                            // read.", desc becomes " file to read.", the dot spacing turns it into
                            // " file to read. ", Trim gives "file to read." and FirstCharToUpper
                            // is applied. The match is a plain substring, so key name also matches
                            // inside filename:.
                            if (shapedescription.ToLower().Contains(kvp.Key.ToLower() + ":"))
                            {
                                string desc = shapedescription.ToLower().Split(kvp.Key.ToLower() + ":")[1];
                                desc = desc.Split("\n")[0];
                                desc = desc.Replace(kvp.Key.ToLower() + ":", "");
                                desc = desc.Replace(". ", ".").Replace(".", ". ").Trim();
                                item.Description = desc.FirstCharToUpper();
                            }


                            // Items whose names contain either of these two strings are left off
                            // the grid.
                            if (propgrid.Items != null 
                                    && item.PropertyName.Contains("typegebeurtenisdetails") == false 
                                    && item.PropertyName.Contains("eventtypedescription") == false)
                                propgrid.Items.Add(item);
                        }
                    }
                    // Any exception while building items is swallowed, which can leave the grid
                    // partly filled.
                    propgrid.RefreshPropertygrid();
                }
                catch (Exception)
                {
                }
            }
            else
            {
                propgrid.Items?.Clear();
            }
        }

        /// <summary>
        /// Splits a step into template metadata (name, category, description, icon, label, type)
        /// and fields holding every other key. Missing metadata becomes empty text, label falls
        /// back to name and type to shape; name itself is required. A fields entry with the same
        /// key is overwritten.
        /// </summary>
        public Template Step_To_Template(Dictionary<string, object> step)
        {
            Template template = new Template();
            List<string> skipItems = new List<string>() { "name", "id", "category", "description", "icon", "label", "type" };
            
            template.name = step["name"].ToString();

            if (step.ContainsKey("category"))
                template.category = step["category"].ToString();
            else
                template.category = "";
            if (step.ContainsKey("description"))
                template.description = step["description"].ToString();
            else
                template.description = "";
            if (step.ContainsKey("icon"))
                template.icon = step["icon"].ToString();
            else
                template.icon = "";
            if (step.ContainsKey("label"))
                template.label = step["label"].ToString();
            else
                template.label = step["name"].ToString();
            if (step.ContainsKey("type"))
                template.type = step["type"].ToString();
            else
                template.type = "shape";

            foreach (string key in step.Keys)
            {
                if (!skipItems.Contains(key))
                    if (((IDictionary<string, object>)template.fields).ContainsKey(key) == false)
                        ((IDictionary<string, object>)template.fields).Add(key, step[key]);
                    else
                        ((IDictionary<string, object>)template.fields)[key] = step[key];
            }
            return template;
        }

        /// <summary>
        /// Builds a step with a fresh GUID id, the template's type, its name when not null, IsStart
        /// read from fields, and shape_description from the template description, then copies every
        /// fields entry over these. Fields win on shared keys: a template made by Step_To_Template
        /// keeps shape_description in fields, so the step gets that original text back instead of
        /// the template description.
        /// </summary>
        public Dictionary<string, object> Template_to_step(Template temp)
        {
            Dictionary<string, object> step = new Dictionary<string, object>() { { "id", Guid.NewGuid().ToString() },
                                                                                { "type", temp.type } };
            if(temp.name!=null)
                step.Add("name", temp.name);
            step.Add("IsStart", temp.fields.IsStart);
            step.Add("shape_description", temp.description);

            foreach (KeyValuePair<string, object> kv in temp.fields)
                step[kv.Key] = kv.Value;
            return step;
        }

        /// <summary>
        /// When the connector collection holds exactly one item that is not a plain
        /// ConnectorViewModel, that item gets a step with a fresh GUID id, type connector and the
        /// ids of its ends, unless it has a step already. Every change, whatever the count, then
        /// reruns CorrectVariables.
        /// </summary>
        private void Cc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var lst = (ConnectorCollection)sender;
            if (lst.Count == 1)
            {
                StepConnector con_ = null;
                if (lst[0].GetType() != typeof(ConnectorViewModel))
                {
                    // The cast treats any connector that is not a plain ConnectorViewModel as a
                    // StepConnector.
                    con_ = (StepConnector)lst[0];

                    if (con_.step == null)
                    {
                        string id = Guid.NewGuid().ToString();
                        con_.ID = id;

                        con_.step = new Dictionary<string, object>() { { "id", id }, { "type", "connector" } };

                        if (con_.SourceNode != null)
                            con_.step["source"] = ((StepShape)con_.SourceNode).ID.ToString();
                        if (con_.TargetNode != null)
                            con_.step["target"] = ((StepShape)con_.TargetNode).ID.ToString();
                    }
                }
            }

            CorrectVariables();
        }

        /// <summary>
        /// Keeps the step's id, source and target in line when a connector end is moved to another
        /// shape. A cleared end leaves the old id in step until Get_steps writes an empty string.
        /// step must exist, which Add_connector ensures.
        /// </summary>
        private void Conn_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SourceNode" || e.PropertyName == "TargetNode")
            {
                StepConnector con = sender as StepConnector;
                if (con != null)
                {
                    con.step["id"] = con.ID;
                    if (e.PropertyName == "SourceNode" && con.SourceNode != null)
                        con.step["source"] = ((StepShape)con.SourceNode).ID.ToString();
                    if (e.PropertyName == "TargetNode" && con.TargetNode != null)
                        con.step["target"] = ((StepShape)con.TargetNode).ID.ToString();
                }
            }
        }

        private void Connector_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetNode")
            {
            }
        }

        /// <summary>
        /// Turns a pasted shape into an independent step: fresh Guid id, ShapeStyle with white
        /// label text, offset 25 right and down, and a new dictionary filled from the source
        /// shape's step, then shows it in the grid. The copy is one level deep, so nested values
        /// such as node stay shared until Get_steps replaces them. If the item is not a StepShape,
        /// the catch handles it as a StepConnector with black text and the default style.
        /// OnItemAdded runs for every addition.
        /// </summary>
        private void Diagram_ItemAdded(object sender, ItemAddedEventArgs args)
        {
            DiagramItemAddedEventArgs e = new DiagramItemAddedEventArgs();
            e.AddedItem = args.Item;

            if (args.ItemSource == ItemSource.ClipBoard)
            {
                try
                {
                    if (args.Info != null)
                    {
                        StepShape pasteitem = (StepShape)(DiagramMain.Info as IGraphInfo).GetObject(((PasteCommandInfo)args.Info).SourceId);
                        StepShape item = (StepShape)args.Item;

                        item.ID = Guid.NewGuid();
                        item.ShapeStyle = Application.Current.Resources["ShapeStyle"] as Style;
                        if (item.Annotations != null)
                        {
                            foreach (IAnnotation ann in (IEnumerable<IAnnotation>)item.Annotations)
                                ann.Foreground = new SolidColorBrush(Colors.White);
                        }

                        item.OffsetX += 25;
                        item.OffsetY += 25;

                        item.step = new Dictionary<string, object>();
                        foreach (var kv in pasteitem.step)
                            item.step.Add(kv.Key, kv.Value);

                        // The step id is set to the same Guid so Get_shape_by_id finds the copy by
                        // its new id rather than the source's.
                        item.step["id"] = item.ID;

                        PropGrid.SelectedObject = null;
                        Step_to_propgrid(item.step, PropGrid);
                    }
                }
                catch
                {
                    StepConnector conn = (StepConnector)args.Item;
                    if (conn.Annotations != null)
                    {
                        foreach (IAnnotation ann in (IEnumerable<IAnnotation>)conn.Annotations)
                            ann.Foreground = new SolidColorBrush(Colors.Black);
                    }
                    Set_connector_style(conn);
                }
            }
            OnItemAdded(e);
        }

        /// <summary>
        /// Only StepShape nodes reach the grid; selecting a connector leaves the grid as it was.
        /// </summary>
        private void Diagram_ItemSelectedEvent(object sender, DiagramEventArgs args)
        {
            if (args.Item is INode)
            {
                StepShape shape = args.Item as StepShape;
                if (shape != null)
                {
                    StepShape item = (StepShape)args.Item;
                    Step_to_propgrid(item.step, PropGrid);
                }
            }
        }

        /// <summary>
        /// Keeps the start shape level with the first shape it connects to: when that shape
        /// changes, start takes its OffsetY. Example: the first task moved to y 300 pulls start to
        /// y 300. It reads the cached start field, and any cast failure, such as a change event for
        /// another item, is ignored.
        /// </summary>
        private void Diagram_NodeChangedEvent(object sender, ChangeEventArgs<object, NodeChangedEventArgs> args)
        {
            var firstconn = Get_connector_by_source(start);
            if (firstconn == null)
                return;

            try
            {
                var node_id = ((StepShape)((DiagramEventArgs)args).Item).ID.ToString();
                StepShape target = (StepShape)firstconn.TargetNode;
                if (node_id == target.ID.ToString())
                {
                    var offsety = target.OffsetY;
                    start.OffsetY = offsety;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a JSON array into a dictionary in which nested objects and arrays are stored under
        /// the key name; scalar elements such as strings or numbers add nothing. As every element
        /// uses the same key, a second object or array makes Add throw, and the catch returns the
        /// dictionary holding only the first.
        /// </summary>
        private Dictionary<string, object> Jobject_to_List(JArray attr, string name)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();
            try
            {
                foreach (JToken attrib in attr)
                {
                    if (attrib.GetType() == typeof(JObject))
                    {
                        Dictionary<string, object> result = Jobject_to_object(attrib as JObject);
                        dict.Add(name, result);
                    }

                    if (attrib.GetType() == typeof(JArray))
                        dict.Add(name, Jobject_to_List(attrib as JArray, name));
                }
            }
            catch (Exception)
            {
            }
            return dict;
        }

        /// <summary>
        /// Recursively copies a JSON object into a dictionary: objects become dictionaries, arrays
        /// go through Jobject_to_List and so also become dictionaries, and scalars are unwrapped to
        /// their JValue.Value, with JSON null giving null.
        /// </summary>
        private Dictionary<string, object> Jobject_to_object(JObject attr)
        {
            Dictionary<string, object> dict = new Dictionary<string, object>();

            foreach (KeyValuePair<string, JToken> attrib in attr)
            {
                if (attrib.Value != null && attrib.Value.GetType() == typeof(JObject))
                {
                    Dictionary<string, object> result = Jobject_to_object(attrib.Value as JObject);
                    dict.Add(attrib.Key, result);
                }
                else if (attrib.Value != null && attrib.Value.GetType() == typeof(JArray))
                {
                    Dictionary<string, object> result = Jobject_to_List(attrib.Value as JArray, attrib.Key);
                    dict.Add(attrib.Key, result);
                }
                else
                {
                    dict.Add(attrib.Key, (attrib.Value as JValue)?.Value);
                }
            }
            return dict;
        }

        /// <summary>
        /// Any node added or removed reruns CorrectVariables.
        /// </summary>
        private void Nc_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CorrectVariables();
        }

        /// <summary>
        /// Marks the flow dirty before raising ItemAdded.
        /// </summary>
        private void OnItemAdded(DiagramItemAddedEventArgs e)
        {
            IsDirtyFlow = true;
            EventHandler<DiagramItemAddedEventArgs> handler = ItemAdded;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Handlers run before IsDirtyFlow is set, so they still see the previous flag.
        /// </summary>
        protected virtual void OnPropgridUpdated(Syncfusion.Windows.PropertyGrid.ValueChangedEventArgs e)
        {
            EventHandler<Syncfusion.Windows.PropertyGrid.ValueChangedEventArgs> handler = PropgridUpdated;
            handler?.Invoke(this, e);
            IsDirtyFlow = true;
        }

        protected virtual void OnNodeChanged(NodeChangedEventArgs e)
        {
            EventHandler<NodeChangedEventArgs> handler = NodeChanged;
            handler?.Invoke(this, e);
            IsDirtyFlow = true;
        }

        /// <summary>
        /// Forwards every grid edit to PropgridUpdated through OnPropgridUpdated.
        /// </summary>
        private void Propgrid_ValueChanged(object sender, Syncfusion.Windows.PropertyGrid.ValueChangedEventArgs args)
        {
            OnPropgridUpdated(args);
        }
    }
}
