/*
 * Finds a Python interpreter, sets this process's environment for it and starts the embedded
 * engine through Python.Runtime; it also prunes a step list and turns results into text.
 * Get_python_path returns a saved location or the first python.exe found on PATH, and saves what
 * it finds. Prepare_python calls it, derives the install folder and sets PYTHONHOME, PATH,
 * PYTHONPATH and the Tcl/Tk variables before choosing the Python DLL and calling
 * PythonEngine.Initialize. Remove_Non_Connected_Nodes changes the list it is given in place and
 * returns that same list.
 */
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace BPMN_RPA_Studio
{
    #region [COMMUNICATION WITH PYTHON]

    public partial class Python
    {
        /// <summary>
        /// Install folder with no trailing backslash, set by Prepare_python and used as the base
        /// for every path it builds.
        /// </summary>
        public string pythonPath;

        public string Get_python_path()
        {
            // A saved value is returned as it is unless it is blank or just "python.exe" in any
            // case; either of those starts a PATH search.
            if (Properties.Settings.Default.PythonLocation.Trim().Length > 0 && Properties.Settings.Default.PythonLocation.ToLower() != "python.exe")
            {
                return Properties.Settings.Default.PythonLocation;
            }
            else
            {
                string path_variables = Environment.GetEnvironmentVariable("PATH");
                if (path_variables != null)
                {
                    List<string> directories = path_variables.Split(';').ToList();

                    foreach (string directory in directories)
                    {
                        if (File.Exists(Path.Combine(directory, "python.exe")))
                        {
                            string path = Path.Combine(directory, "python.exe");

                            // Saving the hit means later calls return the setting without scanning
                            // PATH again.
                            Properties.Settings.Default.PythonLocation = path;
                            Properties.Settings.Default.Save();

                            return path;
                        }
                    }
                }
                // An empty string means no interpreter was found, and Prepare_python then only
                // raises its started and ended events.
                return "";
            }
        }

        public void Prepare_python()
        {
            OnBackgroundProcessStarted(new StepEventArgs());

            // The second call below gets the same answer, because a PATH hit has already been
            // saved as the setting.
            if (Get_python_path() != "")
            {
                // For example "C:\Py\python.exe" becomes "C:\Py\" and then "C:\Py" once the
                // trailing backslash is cut.
                pythonPath = Get_python_path().Replace("python.exe", "");
                if (pythonPath.EndsWith("\\")) pythonPath = pythonPath.Substring(0, pythonPath.Length - 1);

                // If the derived folder holds no python.exe, nothing is configured and only the
                // two events are raised.
                if (File.Exists(pythonPath + "\\python.exe"))
                {
                    //Set PYTHONHOME
                    Environment.SetEnvironmentVariable("PYTHONHOME", pythonPath, EnvironmentVariableTarget.Process);

                    //Set PATH
                    List<string> python_package_directories = Directory.GetDirectories(pythonPath + "\\Lib\\site-packages", "*", SearchOption.AllDirectories).ToList();
                    // Every subfolder of site-packages, at any depth, is added to PYTHONPATH.
                    string package_directories = String.Join(";", python_package_directories);
                    
                    List<string> tcl_directories = Directory.GetDirectories(pythonPath + "\\tcl", "tcl*.*", SearchOption.AllDirectories).ToList();
                    // Only the last matching Tcl folder in enumeration order is kept; joining a
                    // single string just returns it.
                    string tcl_directory = String.Join(";", tcl_directories.Last());

                    // The interpreter and Tcl folders come before the machine-level PATH, and the
                    // user-level PATH is left out.
                    string path = pythonPath
                              + ";" + tcl_directory
                              + ";" + Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine);
                    Environment.SetEnvironmentVariable("PATH", path, EnvironmentVariableTarget.Process);

                    // Unlike the others, TCLLIBPATH and TCL_LIBRARY are written to the user
                    // environment, so they persist beyond this process.
                    Environment.SetEnvironmentVariable("TCLLIBPATH", tcl_directory, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TCL_LIBRARY", tcl_directory, EnvironmentVariableTarget.User);
                    Environment.SetEnvironmentVariable("TK_LIBRARY", tcl_directory, EnvironmentVariableTarget.Process);
                    Environment.SetEnvironmentVariable("LD_LIBRARY_PATH", tcl_directory, EnvironmentVariableTarget.Process);

                    //Set PYTHONPATH
                    Environment.SetEnvironmentVariable("PYTHONPATH",
                           $"{pythonPath}\\Lib\\site-packages;{pythonPath}\\Lib;{pythonPath}\\DLLs;{package_directories};{tcl_directory}", EnvironmentVariableTarget.Process);

                    // The pattern matches names such as python39.dll, and the last match is used
                    // only if no DLL has been chosen yet.
                    List<string> dlls = Directory.GetFiles(pythonPath, "python??.dll").ToList();
                    if (Runtime.PythonDLL == null)
                        Runtime.PythonDLL = dlls.Last();
                    Assembly assembly = typeof(Python).Assembly;
                    PythonEngine.ProgramName = assembly.GetName().Name;
                    PythonEngine.PythonHome = pythonPath;
                    PythonEngine.PythonPath = Environment.GetEnvironmentVariable("PYTHONPATH", System.EnvironmentVariableTarget.Process);
                    // The home, path and DLL settings above must be in place before this call.
                    PythonEngine.Initialize();
                }
            }

            // Also raised when no interpreter is found; an exception leaves the started event
            // unpaired.
            OnBackgroundProcessEnded(new StepEventArgs());
        }

        /// <summary>
        /// Works in three passes: it collects the ids named by connectors, removes shapes that no
        /// connector names, and then marks as starters the ids that appear as a source but never as
        /// a target.
        /// </summary>
        public List<Dictionary<string, object>> Remove_Non_Connected_Nodes(List<Dictionary<string, object>> steps)
        {
            //Create a list of all the Ids in a list
            List<string> every_single_step_in_connector = new List<string>();
            foreach (Dictionary<string, object> step in steps)
            {
                if (step.ContainsKey("type"))
                {
                    if (step["type"].ToString().ToLower() == "connector")
                    {
                        // Every connector needs both "source" and "target" keys; a missing one
                        // throws.
                        if (!every_single_step_in_connector.Contains(step["source"].ToString()))
                            every_single_step_in_connector.Add(step["source"].ToString());
                        if (!every_single_step_in_connector.Contains(step["target"].ToString()))
                            every_single_step_in_connector.Add(step["target"].ToString());
                    }
                }
            }
            //Remove non connected nodes
            List<string> every_single_source = new List<string>();
            List<string> every_single_target = new List<string>();

            for (int x = 0; x < steps.Count; x++)
            {
                Dictionary<string, object> step = steps[x];
                if (step.ContainsKey("type"))
                {
                    if (step["type"].ToString().ToLower() == "shape")
                    {
                        if (!every_single_step_in_connector.Contains(step["id"].ToString()))
                        {
                            // Removing shifts the following items down one place, so x is
                            // decremented so that the item now at this index is checked next.
                            steps.Remove(steps[x]);
                            x--;
                        }
                    }
                    else
                    {
                        // Any typed step that is not a shape, connectors included, adds its source
                        // and target.
                        if (step.ContainsKey("source"))
                            every_single_source.Add(step["source"].ToString());
                        if (step.ContainsKey("target"))
                            every_single_target.Add(step["target"].ToString());
                    }
                }
            }

            // With connectors A→B and B→C, the sources are {A,B} and the targets are {B,C}, so
            // only A is a starter.
            List<string> missing_starters = every_single_source.Except(every_single_target).ToList();

            //Check if there is a start block
            foreach (Dictionary<string, object> step in steps)
            {
                if (step.ContainsKey("id"))
                {
                    // Non-starters have IsStart cleared only where that key exists, and a starter
                    // gets the name "start" only if it has no name; IsStart is never set to true.
                    if (!missing_starters.Contains(step["id"].ToString()))
                    {
                        //Remove start block from all object that are not suppose to be a start

                        if (step.ContainsKey("IsStart"))
                            step["IsStart"] = false;
                    }
                    else
                    {
                        //Check which step needs to be a starter and make it a start
                        if (!step.ContainsKey("name"))
                            step.Add("name", "start");
                    }
                }
            }
            return steps;
        }

        /// <summary>
        /// Appends each result's ToString and a newline, so [1,2] gives "1\n2\n" and an empty
        /// sequence gives "".
        /// </summary>
        public string Results_to_String(dynamic results)
        {
            string results_String = "";
            foreach (dynamic result in results)
            {
                results_String += ((string)result.ToString()) + "\n";
            }
            return results_String;
        }
    }


    #endregion [COMMUNICATION WITH PYTHON]
    
}
