/*
 * Checks a diagram flow and collects what it finds as ErrorMessage entries in Errors.
 * Check_For_Errors walks the steps in execution order. It checks start and end shapes, gateway
 * connectors, connectors into the start shape and variable names, then DirectCheck looks at every
 * connector's endpoints. Output variables found on the way are added to Variables, so later %name%
 * references are checked against the system variables plus everything declared earlier. ShowErrors
 * turns the list into rows of the main window's error list, and two events report each new finding
 * and the end of a check.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Diagram;
using Syncfusion.UI.Xaml.Diagram.Stencil;

namespace BPMN_RPA_Studio {
	public sealed class FlowCheck {
		/// <summary>
		/// Taken from the main window once, in the constructor; the checks read shapes and
		/// connectors through it.
		/// </summary>
		public Diagram Dg;
		/// <summary>
		/// Nothing in this class clears it, so running Check_For_Errors twice on one instance keeps
		/// the earlier entries.
		/// </summary>
		public List<ErrorMessage> Errors = new List<ErrorMessage>();
		/// <summary>
		/// After construction this is the same list object as systemvariables, so declared output
		/// variables are appended to that list and stay for later checks on this instance.
		/// </summary>
		public List<string> Variables;
		public MainWindow Win;
		/// <summary>
		/// Built-in names that always count as declared; they use the same %...% form that
		/// Check_Step_Inputs_On_Variables extracts.
		/// </summary>
		private List<string> systemvariables = new List<string> {
			"%__folder_desktop__%",
			"%__folder_downloads__%",
			"%__folder_system__%",
			"%__month__%",
			"%__now__%",
			"%__now_formatted__%",
			"%__time__%",
			"%__time_formatted__%",
			"%__today__%",
			"%__today_formatted__%",
			"%__tomorrow__%",
			"%__tomorrow_formatted__%",
			"%__user_name__%",
			"%__weeknumber__%",
			"%__year__%",
			"%__yesterday__%",
			"%__yesterday_formatted__%"
		};
		/// <summary>
		/// Display names indexed by the numeric value of Category in Add_Error, so the list order
		/// has to follow the enum order.
		/// </summary>
		private List<string> Categories = new List<string> { "Flow Sequence", "Variable usage", "Gateway usage", "Shape output", "Connector usage", "Loop Sequence" };
		/// <summary>
		/// Icon names indexed by ShowIcon; GetListviewItem loads images/&lt;name&gt;.png from them,
		/// for example images/warning.png.
		/// </summary>
		private List<string> Icons = new List<string> { "ok", "warning", "error" };

		public FlowCheck(MainWindow main) {
			Win = main;
			Dg = Win.Dg;
			Variables = systemvariables;
		}

		/// <summary>
		/// Raised by Add_Error after each entry it adds, carrying the whole Errors list; entries
		/// added directly with Errors.Add do not raise it.
		/// </summary>
		public event EventHandler<FlowCheckEventArgs> ErrorsDetected;
		/// <summary>
		/// Raised once at the end of Check_For_Errors, when Errors holds at least one entry.
		/// </summary>
		public event EventHandler<FlowCheckEventArgs> FlowCheckEnded;

		/// <summary>
		/// Each step dictionary is read as having a "type" key; shapes also need "IsStart", "name"
		/// and "id", and connectors need "target" and "id".
		/// </summary>
		public void Check_For_Errors() {
			bool isEnd = false;
			bool isCrossingConnector = false;
			string startid = "";
			// After the loop, beforeEnd holds the last shape in the sequence and end holds the
			// last connector; the end-shape test compares the two.
			Dictionary<string, object> beforeEnd = null;
			Dictionary<string, object> end = null;

			if (!Dg.HasStart()) Add_Error(Category.FlowSequence, "The Flow has no start", "", ShowIcon.Error);
			var steps = Dg.Get_steps_in_right_sequence();
			foreach (var step in steps) {
				if ((string)step["type"] == "shape") {
					beforeEnd = step;
					// Remembered so that later connectors pointing at the start shape can be
					// recognised; connectors seen before the start shape are compared with an
					// empty id.
					if ((bool)step["IsStart"]) startid = (string)step["id"];
					// An end is a shape named exactly "end", or one whose name starts with "exit
					// with code " in any case, e.g. "Exit With Code 3".
					if (step["name"].ToString() == "end" || step["name"].ToString().ToLower().StartsWith("exit with code ")) {
						isEnd = true;
					}

					var connectors = Dg.Get_connectors_by_Target(step.ToStepShape());
					// beforeEnd is the current shape at this point, so the warning points at it.
					if (connectors.Count > 1) Add_Error(Category.FlowSequence, "The shape '" + step["name"] + "' has more than one incoming connector. Use a Parallel Gateway to merge 2 connectors into one.", (string)beforeEnd["id"], ShowIcon.Warning);
				}

				if (step.ContainsKey("type")) {

					// Matches any type containing "exclusive gateway", ignoring case; only the
					// first annotation of each outgoing connector is read as its label.
					if (step["type"].ToString().ToLower().Contains("exclusive gateway")) {
						bool truefound = false;
						bool falsefound = false;
						var connectors = Dg.Get_connectors_by_source(step.ToStepShape());
						foreach (var conn in connectors) {
							var annots = (conn.Annotations as ObservableCollection<IAnnotation>);
							if (annots.Count > 0) {
								var label = annots[0].Content.ToString();
								if (label.ToLower() == "true") truefound = true;
								if (label.ToLower() == "false") falsefound = true;
							}
						}
						// Both labels are required, so a gateway with no labelled outgoing
						// connectors gets both errors.
						if (!falsefound) Add_Error(Category.FlowSequence, "The Exclusive Gateway has no outgoing 'False' connector.", (string)step["id"], ShowIcon.Error);
						if (!truefound) Add_Error(Category.FlowSequence, "The Exclusive Gateway has no outgoing 'True' connector.", (string)step["id"], ShowIcon.Error);

					}

					// An exact, case-insensitive match, unlike the substring test for the
					// exclusive gateway.
					if (step["type"].ToString().ToLower() == "parallel gateway") {

						var connectors = Dg.Get_connectors_by_source(step.ToStepShape());
						if (connectors.Count > 1) Add_Error(Category.FlowSequence, "The Parallel Gateway has more than one outgoing connector. Only sequential flows are supported.", (string)step["id"], ShowIcon.Error);

					}
				}

				if ((string)step["type"] == "connector") {
					end = step;
					// A connector whose target is the start shape leads back into the start; the
					// error points at the connector's id.
					if ((string)step["target"] == startid) {
						var errmsg = new ErrorMessage();
						errmsg.Category = "Flow Sequence";
						errmsg.Icon = "error";
						errmsg.Message = "The start Shape has an incoming connector";
						errmsg.StepID = (string)step["id"];
						Errors.Add(errmsg);
					}

				}

				// When both spellings are present, the capitalised key is used.
				if (step.ContainsKey("output_variable") || step.ContainsKey("Output_variable")) {
					var varname = "output_variable";
					if (step.ContainsKey("Output_variable")) varname = "Output_variable";

					// A well-formed name such as "%total%" is registered before
					// Check_Step_Inputs_On_Variables runs for this step, so the step's own output
					// value passes that check.
					if (((string)step[varname]).StartsWith("%") && ((string)step[varname]).EndsWith("%")) {
						if (!Variables.Contains((string)step[varname])) Variables.Add((string)step[varname]);
					} else {
						// Only one of the three tests below can hold for a malformed name:
						// "total%" lacks the leading sign, "%total" the trailing one, and "total"
						// both.
						if (!((string)step[varname]).StartsWith("%") && ((string)step[varname]).EndsWith("%")) {
							Add_Error(Category.Variable, "The variable name '" + (string)step[varname] + "' does not start with a % sign.", (string)step["id"], ShowIcon.Error);
						}
						if (((string)step[varname]).StartsWith("%") && !((string)step[varname]).EndsWith("%")) {
							Add_Error(Category.Variable, "The variable name '" + (string)step[varname] + "' does not end with a % sign.", (string)step["id"], ShowIcon.Error);
						}
						if (!((string)step[varname]).StartsWith("%") && !((string)step[varname]).EndsWith("%")) {
							Add_Error(Category.Variable, "The variable name '" + (string)step[varname] + "' does not start or end with a % sign.", (string)step["id"], ShowIcon.Error);
						}
					}
				}

				Check_Step_Inputs_On_Variables(step);
			}

			DirectCheck();
			// When the last shape is not named "end" but the last connector in the sequence leaves
			// from it, the flow counts as ending there and no missing-end error is added.
			if (beforeEnd?["name"].ToString() != "end") {
				if (end?["source"].ToString() == beforeEnd?["id"].ToString()) isCrossingConnector = true;
			}
			if (!isEnd && !isCrossingConnector) {
				var errmsg = new ErrorMessage();
				errmsg.Category = "Flow Sequence";
				errmsg.Icon = "error";
				errmsg.Message = "The Flow has no end shape.";
				errmsg.StepID = "";
				Errors.Add(errmsg);
			}

			// Adds an "ok" entry after a clean check, so listeners always receive a non-empty
			// list.
			if (Errors.Count == 0) {
				var errmsg = new ErrorMessage();
				errmsg.Category = "Flow Sequence";
				errmsg.Icon = "ok";
				errmsg.Message = "There are no errors detected in the Flow.";
				errmsg.StepID = "";
				Errors.Add(errmsg);
			}
			OnFlowCheckEnded(new FlowCheckEventArgs { Errors = Errors });
		}


		/// <summary>
		/// Scans every connector in Dg.Cc, not only those in the ordered step list, so connectors
		/// outside the sequence are checked too. Each one is cast to Diagram.StepConnector, and
		/// each loose start or end point adds its own error.
		/// </summary>
		public void DirectCheck() {
			Dictionary<string, int> connected = new Dictionary<string, int>();
			Dictionary<string, int> connectedsource = new Dictionary<string, int>();
			foreach (var conn in Dg.Cc) {
				var connector = (Diagram.StepConnector)conn;
				if (connector.TargetNode != null) {
					if (connected.ContainsKey(((Diagram.StepShape)connector.TargetNode).ID?.ToString())) {
						connected[((Diagram.StepShape)connector.TargetNode).ID.ToString()] += 1;
						var errmsg = new ErrorMessage();
						errmsg.Category = "Gateway usage";
						errmsg.Icon = "warning";
						errmsg.StepID = ((Diagram.StepShape)connector.TargetNode).ID.ToString();
						errmsg.Message = "The Shape has more than one incoming connector. A parallel gateway should be used.";
						Errors.Add(errmsg);
					}
				} else {
					if (connector.TargetNode != null) connected.Add(((Diagram.StepShape)connector.TargetNode).ID.ToString(), 1);
				}
				if (connector.SourceNode != null) {
					if (connectedsource.ContainsKey(((Diagram.StepShape)connector.SourceNode).ID.ToString())) {
						connectedsource[((Diagram.StepShape)connector.SourceNode).ID.ToString()] += 1;

						var errmsg = new ErrorMessage();
						errmsg.Category = "Gateway usage";
						errmsg.Icon = "warning";
						errmsg.StepID = ((Diagram.StepShape)connector.SourceNode).ID.ToString();
						errmsg.Message = "The Shape has more than one outgoing connector. A parallel gateway should be used.";
						Errors.Add(errmsg);
					}
				} else {
					if (connector.SourceNode != null) connectedsource.Add(((Diagram.StepShape)connector.SourceNode).ID.ToString(), 1);
				}

				if (connector.SourceNode == null) {
					// A connector with neither an ID nor a step id gets a fresh GUID in both
					// places, so the error's StepID refers to something the list row can carry.
					if (connector.ID == null && connector.step["id"] == null) {
						connector.ID = Guid.NewGuid().ToString();
						connector.step["id"] = (connector.ID).ToString();
					}
					var errmsg = new ErrorMessage();
					errmsg.Category = "Connector usage";
					errmsg.Icon = "error";
					errmsg.StepID = (connector.ID).ToString();
					errmsg.Message = "The startpoint of the connector is not connected to a Shape.";
					Errors.Add(errmsg);
				}
				// A connector with both ends loose yields two errors, one for each end.
				if (connector.TargetNode == null) {
					if (connector.ID == null && connector.step["id"] == null) {
						connector.ID = Guid.NewGuid().ToString();
						connector.step["id"] = (connector.ID).ToString();
					}
					var errmsg = new ErrorMessage();
					errmsg.Category = "Connector usage";
					errmsg.Icon = "error";
					errmsg.StepID = (connector.ID).ToString();
					errmsg.Message = "The endpoint of the connector is not connected to a Shape.";
					Errors.Add(errmsg);
				}

			}
		}

		/// <summary>
		/// Builds one row: a 15x15 icon in a 20-pixel column, the message in the stretching column,
		/// and an empty 100-pixel column on the right.
		/// </summary>
		public ListViewItem GetListviewItem(ErrorMessage msg) {
			ListViewItem newItem = new ListViewItem();

			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition());

			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(10, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(100) });

			var image = new Image().GetBitmapInImage("images/" + msg.Icon + ".png", 15, 15);
			Grid.SetColumn(image, 0);
			grid.Children.Add(image);

			var name = new Label {
				Content = msg.Message
			};

			Grid.SetColumn(name, 1);
			grid.Children.Add(name);

			newItem.Content = grid;
			// The step id is kept in Tag so whoever handles the row can find the related shape or
			// connector; it is empty for flow-wide messages.
			newItem.Tag = msg.StepID;
			return newItem;
		}

		/// <summary>
		/// Replaces the window's list contents with one row per entry in Errors, in the order they
		/// were added.
		/// </summary>
		public void ShowErrors() {
			Win.ErrorListView.Items.Clear();
			foreach (ErrorMessage msg in Errors) {
				var item = GetListviewItem(msg);
				Win.ErrorListView.Items.Add(item);
			}
		}


		/// <summary>
		/// Most checks add their errors here: this maps the enums to display strings and notifies
		/// ErrorsDetected after every single entry.
		/// </summary>
		private void Add_Error(Category category, string Err, string StepID, ShowIcon icon) {
			var errmsg = new ErrorMessage();
			errmsg.Category = Categories[(int)category];
			errmsg.Message = Err;
			errmsg.StepID = StepID;
			errmsg.Icon = Icons[(int)icon];
			Errors.Add(errmsg);
			OnErrorsDetected(new FlowCheckEventArgs { Errors = Errors });
		}

		/// <summary>
		/// Scans every string value of the step, whatever its key, for %...% references and checks
		/// each one against Variables. A reference is cut to its base name before lookup:
		/// "%order.total%" becomes "%order%" and "%items[2]%" becomes "%items%". A name that
		/// matches only when case is ignored gets its own message.
		/// </summary>
		private void Check_Step_Inputs_On_Variables(Dictionary<string, object> step) {
			foreach (var key in step.Keys) {
				if (step[key] is string) {
					var input = (string)step[key];
					var newvalue = input;
					var cont = true;
					while (cont) {
						// Takes the first two % signs as one reference; with fewer than two signs
						// left, the loop stops.
						var index = newvalue.IndexOf("%", StringComparison.Ordinal);
						var index2 = newvalue.IndexOf("%", index + 1, StringComparison.Ordinal);
						if (index > -1 && index2 > index) {
							var varname = newvalue.Substring(index, index2 + 1 - index);
							var origvarname = varname;
							if (varname.Contains(".")) varname = varname.Split(".")[0] + "%";
							if (varname.Contains("[") && varname.Contains("]")) varname = varname.Split("[")[0] + "%";
							if (!Variables.Contains(varname)) {
								if (Variables.ConvertAll(d => d.ToLower()).Contains(varname.ToLower())) {
									Add_Error(Category.Variable, "The variable '" + varname + "' in step '" + (string)step["name"] + "' doesn't have the right lowercase or capital characters.", (string)step["id"], ShowIcon.Error);
								} else {
									Add_Error(Category.Variable, "The variable '" + varname + "' in step '" + (string)step["name"] + "' isn't declared in an earlier step as variable_output.", (string)step["id"], ShowIcon.Error);
								}
							}
							// Replacing every occurrence with a space removes that pair of signs,
							// so "%a% and %b%" becomes " and %b%" and the next pass checks "%b%";
							// a repeated reference is reported once per value.
							newvalue = newvalue.Replace(origvarname, " ");
						} else {
							cont = false;
						}
						if (!newvalue.Contains("%")) {
							cont = false;
						}
					}
				}
			}
		}

		private void OnErrorsDetected(FlowCheckEventArgs e) {
			// Reads the event into a local once, so the null test and the call use the same
			// delegate.
			var handler = ErrorsDetected;
			handler?.Invoke(this, e);
		}

		private void OnFlowCheckEnded(FlowCheckEventArgs e) {
			var handler = FlowCheckEnded;
			handler?.Invoke(this, e);
		}
	}

	/// <summary>
	/// Errors is the checker's own list, not a copy, so handlers see entries added after the event
	/// fires.
	/// </summary>
	public class FlowCheckEventArgs {
		public List<ErrorMessage> Errors;
	}
}
