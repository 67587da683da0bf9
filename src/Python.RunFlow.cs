/*
 * Runs a BPMN flow file through the Python engine package one step at a time, under the Python
 * global interpreter lock, and reports progress through the class's step events. It adds the
 * PYTHONPATH folders and each step's module folder to sys.path, finds the start element, then runs
 * each step and asks the engine for the next one until none is left or the StopRunning setting is
 * set. When a reset event is passed, it copies the engine's variables into retn after each step
 * and blocks until the event is set, which allows stepping through a flow. Python errors are
 * reported through StepError and a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using BPMN_RPA_Studio.Properties;
using Newtonsoft.Json;
using Python.Runtime;

namespace BPMN_RPA_Studio
{
    public partial class Python
    {
        /// <summary>
        /// Returns null on every path; progress and output reach callers only through the
        /// StepStarted, StepFinished and StepError events and the background-process events.
        /// </summary>
        public object Run_flow(string filename, string input = "", ManualResetEvent _manualResetEvent = null)
        {
            // An empty Python location stops the run before any event is raised or the interpreter
            // is used.
            if (Settings.Default.PythonLocation.Length == 0)
            {
                MessageBox.Show("The path to your Python.exe file is still unknown. Please enter the path in the 'Options' tab (file --> Options)...",
                    "Path to Python unknown", MessageBoxButton.OK, MessageBoxImage.Warning);
                return null;
            }
            else
            {
                // Signals that loading has begun; it is matched by OnBackgroundProcessEnded once
                // the start element is found, or in the error handler if loading fails.
                OnBackgroundProcessStarted(new StepEventArgs());
                using (Py.GIL())
                {
                    //add the folders of the PYTHONPATH to sys.path, when not yet included
                    string path = System.Environment.GetEnvironmentVariable("PYTHONPATH");
                    // Without a PYTHONPATH there are no folders to add.
                    string[] folders = path?.Split(";") ?? new string[0];

                    using PyModule scope = Py.CreateScope();

                    // Holds the text shown for the run: each step's header is appended to the
                    // previous step's run log, and the whole string is then replaced by the new
                    // run log.
                    var result = "";
                    dynamic sys = scope.Import("sys");
                    foreach (string folder in folders)
                    {
                        // Folders already on sys.path are skipped, so calling this again does not
                        // add duplicates.
                        if (!((bool)sys.path.__contains__(folder)))
                        {
                            sys.path.append(folder);
                        }
                    }

                    dynamic WorkflowEngine = null;

                    // Set before anything runs, so a failure while loading still has arguments to
                    // send with StepError.
                    ErrorArgs = new StepEventArgs();
                    try
                    {
                        dynamic rpa = scope.Import("BPMN_RPA.WorkflowEngine");
                        dynamic codeModule = scope.Import("BPMN_RPA.Scripts.Code");
                        dynamic code = codeModule.Code();

                        //create - or access - the Workflow
                        if (input.Length == 0)
                        {
                            WorkflowEngine = rpa.WorkflowEngine();
                        }
                        else
                        {
                            WorkflowEngine = rpa.WorkflowEngine(input);
                        }

                        //open the Json document and get the flow
                        dynamic jobject = WorkflowEngine.open(filename);
                        dynamic flow = WorkflowEngine.get_flow(jobject);

                        dynamic keepstep = null;
                        dynamic lastresult = null;

                        //find start element
                        foreach (dynamic el in flow)
                        {
                            // Only elements that expose an IsStart member are checked; the first
                            // one whose IsStart is true becomes the first step, and retn is
                            // cleared only when one is found.
                            if (((IEnumerable<string>)el.GetDynamicMemberNames()).Contains("IsStart"))
                            {
                                if ((bool)el.IsStart)
                                {
                                    keepstep = el;
                                    retn.Clear();
                                    break;
                                }
                            }
                        }

                        OnBackgroundProcessEnded(new StepEventArgs());

                        //start looping through all steps
                        int step_num = 1;
                        // Ends when the StopRunning setting is set, or through the break below
                        // once there is no next step; if no start element was found, the first
                        // pass breaks at once.
                        while (!Settings.Default.StopRunning)
                        {
                            if (keepstep != null)
                            {
                                var stepargs = new StepEventArgs();
                                stepargs.StepId = (string)keepstep.id;

                                string stepname = "";
                                try
                                {
                                    // Steps without a readable name fall back to their type, so
                                    // every step has a label for the events.
                                    stepname = (string)keepstep.name;
                                }
                                catch
                                {
                                    stepname = (string)keepstep.type;
                                }

                                stepargs.StepName = stepname;
                                result += String.Format("{0:HH:mm:ss}: Step {1} - Executing step '{2}'...", DateTime.Now, step_num.ToString(), stepname);

                                // Gateways do not advance the count, so with a start event, a
                                // gateway and a task the task is reported as step 2.
                                if (!keepstep.type.ToString().ToLower().Contains("gateway"))
                                    step_num = step_num + 1;

                                stepargs.Results = result;

                                // Keeps the current step as the error arguments, so an exception
                                // in this step is reported with its id and name.
                                ErrorArgs = stepargs;
                                StepStarted?.Invoke(this, stepargs);

                                // A step without a module member throws on the read below, leaving
                                // the value unused; the empty catch then skips the sys.path
                                // change.
                                string module = (string)keepstep.id;
                                
                                try
                                {
                                    module = (string)keepstep.module.ToString();
                                    
                                    if (module.Length > 0)
                                    {
                                        // Drops the last backslash-separated part, so a module of
                                        // "lib\tools\mod" adds the folder "lib\tools" to sys.path.
                                        module = string.Join("\\", module.Split("\\").SkipLast(1));
                                        if (!((bool)sys.path.__contains__(module)))
                                        {
                                            sys.path.append(module);
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                
                                // Exposes the current step to the Python scope under the name
                                // "step".
                                scope.Set("step", keepstep);

                                //run the step
                                dynamic previousresult = lastresult;
                                lastresult = WorkflowEngine.run_flow(keepstep, true);

                                // A step that returns nothing keeps the previous result, so
                                // get_next_step still receives the last non-null result when it
                                // picks the following step.
                                if (lastresult == null) { lastresult = previousresult; }

                                // The engine's run log replaces the text built so far, so the
                                // header added above is shown only until this step finishes.
                                stepargs.Results = Results_to_String(WorkflowEngine.runlog);

                                result = stepargs.Results;

                                //keep the next step
                                keepstep = WorkflowEngine.get_next_step(keepstep, flow, lastresult);

                                //collect the step variables and wait for the signal to continue
                                if (_manualResetEvent != null)
                                {
                                    // Step-through only: the engine itself is passed to listeners
                                    // together with the collected variables.
                                    stepargs.WorkflowEngine = WorkflowEngine;
                                    
                                    try
                                    {
                                        string varname = "";

                                        foreach (dynamic key in WorkflowEngine.variables.keys())
                                        {
                                            // Strips the first and last character of the key's
                                            // text and wraps the rest in percent signs, so a key
                                            // text of "[abc]" becomes "%abc%".
                                            varname = "%" + key.ToString().Substring(1, key.ToString().Length - 2) + "%";

                                            dynamic loopvar = null;
                                            // Finds a loop variable with the same wrapped name;
                                            // the first match wins.
                                            foreach (dynamic prop in WorkflowEngine.loopvariables)
                                            {
                                                if (prop.name.ToString() == varname)
                                                {
                                                    loopvar = prop;
                                                    break;
                                                }
                                            }

                                            dynamic variable = WorkflowEngine.variables.get(varname);

                                            if (loopvar == null)
                                            {
                                                code.get_properties(variable);
                                            }
                                            else
                                            {
                                                // Inside a loop only the item at the loop counter is
                                                // inspected; an index out of range is ignored by the
                                                // empty catch, and code.properties is then used as
                                                // it stands.
                                                int ctr = (int)loopvar.counter.As<int>();

                                                try
                                                {
                                                    code.get_properties(variable.As<object[]>()[ctr]);
                                                }
                                                catch
                                                {
                                                }
                                            }

                                            // Each key is stored in retn together with what
                                            // code.properties holds for it.
                                            if (varname != "")
                                            {
                                                if (retn.ContainsKey(varname))
                                                {
                                                    retn.Remove(varname);
                                                }
                                                // The properties text is parsed as JSON and turned
                                                // into plain objects before it is stored, replacing
                                                // any earlier entry for the same name.
                                                retn.Add(varname, Jobject_to_object(JsonConvert.DeserializeObject(code.properties.ToString())));
                                            }
                                        }
                                    }
                                    catch
                                    { }

                                    // The same retn dictionary is passed on every step, so
                                    // listeners see it keep changing as the run goes on.
                                    stepargs.Properties = retn;

                                    // Pauses this thread until Set() signal is received.
                                    _manualResetEvent.WaitOne(Timeout.Infinite);
                                }

                                // In step-through mode this is raised only after the reset event
                                // has been set.
                                StepFinished?.Invoke(this, stepargs);
                            }

                            if (keepstep == null)
                                break;
                        }

                        // Reached when the loop ends without a Python error, whether the flow
                        // completed or was stopped.
                        WorkflowEngine.error = null;
                    }
                    catch (PythonException ex)
                    {
                        // Reads the engine's db error before the message is reported; the engine
                        // is still null when loading failed.
                        string dbvariable = WorkflowEngine?.db.error;
                        // Raised here too, so a failure while loading also ends the busy state.
                        OnBackgroundProcessEnded(new StepEventArgs());
                        // Only PythonException is handled here; the message goes both to the
                        // StepError listeners and to a message box.
                        string msg = ex.Message;

                        ErrorArgs.Results = msg;

                        // The engine is null here when the failure happened before it was created.
                        ErrorArgs.WorkflowEngine = WorkflowEngine;

                        StepError?.Invoke(this, ErrorArgs);

                        MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                return null;
            }
        }
    }
}
