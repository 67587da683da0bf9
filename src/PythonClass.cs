/*
 * Drives an embedded Python runtime and turns its printed output into .NET dictionaries.
 * create_script takes the Python GIL, imports BPMN_RPA.Scripts.Code and asks its Code object to
 * write a script for a flow file. Get_python_output parses Python output that is a JSON list of
 * JSON-object strings into one dictionary per string, converting nested objects and arrays
 * recursively through Jobject_to_object and Jobject_to_List. Output that is not such a list
 * becomes a single "value" entry, with a line break put before each time of day. The protected On
 * methods raise the class's step and background-process events.
 */
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Python.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;

namespace BPMN_RPA_Studio
{
    // Python Functions
    public partial class Python
    {
     
        public void create_script(string flowfile, string folder, string input = "")
        {
            // The GIL is acquired here and released when the using block below disposes it; every
            // call into Python inside that block needs it.
            Py.GILState gil = Py.GIL();
            var input1 = input;
            // A non-empty RunInput setting overrides the input argument. Text not starting with
            // "{" or "[" is wrapped in single quotes, so abc becomes 'abc', while JSON-like text
            // is passed unchanged.
            if (Properties.Settings.Default.RunInput.Length > 0)
            {
                input1 = Properties.Settings.Default.RunInput;
                if(!input1.StartsWith("{") && !input1.StartsWith("[")) input1 = "'" + input1 + "'";
            }
            using (gil)
            {
                using PyModule scope = Py.CreateScope();
                dynamic codeModule = scope.Import("BPMN_RPA.Scripts.Code");
                dynamic code = codeModule.Code();
                code.create_flow_script(flowfile, folder, input1);
            }
        }


        /// <summary>
        /// Stores the path as PythonPath under HKEY_CURRENT_USER\Software\BPMN_RPA. CreateSubKey
        /// opens the subkey if it exists and creates it otherwise. Software must be opened writable
        /// for that.
        /// </summary>
        public void SetRegKey(string pythonpath)
        {
            using RegistryKey currentUserKey = Registry.CurrentUser.OpenSubKey("Software", true);
            using RegistryKey myAppKey = currentUserKey.CreateSubKey("BPMN_RPA");
            myAppKey.SetValue("PythonPath", pythonpath);
        }

       

        public string Time_newline(string txt)
        {
             // Matches times with an hour of 0 to 23 and ":" or "." separators, such as 9:05:07 or
             // 23.59.59. Replace already covers every occurrence, so Distinct keeps a repeated
             // time from being prefixed twice. For example, "a 10:00:00 b 10:00:00" becomes "a
             // \n10:00:00 b \n10:00:00".
             MatchCollection matches = Regex.Matches(txt,@"(?:2[0-3]|[01]?[0-9])[:.][0-5]?[0-9][:.][0-5]?[0-9]");
            var distinct = matches.ToList().Select(x => x.Value).Distinct();
            foreach(var match in distinct)
                txt = txt.Replace(match, "\n" + match);
            return txt;
        }

        /// <summary>
        /// Each On method copies the event to a local before invoking it. A subscriber removed
        /// between the null check and the call then cannot cause a null reference, and with no
        /// subscribers nothing happens.
        /// </summary>
        protected virtual void OnBackgroundProcessEnded(StepEventArgs e)
        {
            
            EventHandler<StepEventArgs> handler = BackgroundProcessEnded;
            handler?.Invoke(this, e);
        }

        protected virtual void OnBackgroundProcessStarted(StepEventArgs e)
        {
          
            EventHandler<StepEventArgs> handler = BackgroundProcessStarted;
            handler?.Invoke(this, e);
        }

        protected virtual void OnStepFinished(StepEventArgs e)
        {
            EventHandler<StepEventArgs> handler = StepFinished;
            handler?.Invoke(this, e);
        }
        protected virtual void OnError(StepEventArgs e)
        {
         
            EventHandler<StepEventArgs> handler = StepError;
            handler?.Invoke(this, e);
        }
        protected virtual void OnStepStarted(StepEventArgs e)
        { 
           
            EventHandler<StepEventArgs> handler = StepStarted;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Lowercases the name, strips listed verb prefixes and wraps the rest in percent signs.
        /// For example, "Get_Customer" becomes "%customer%".
        /// </summary>
        private string Get_var_Name(string name)
        {
             
            name = name.ToLower();
            List<string> list = new List<string> { "get_", "get", "find_", "find", "open_", "open","lookup_","lookup","search_","search" };
            foreach(var x in list)
            {
                if (name.StartsWith(x))
                {
                    // Only the leading prefix is removed. The loop goes on after a match, so
                    // "get_" followed by "get" can strip more than once.
                    name = name.Substring(x.Length);
                }
            }
            return "%" + name + "%";
        }


        public List<Dictionary<string,object>> Get_python_output(string pythonOutput)
        {
            List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
      
            List<string> results = new List<string>();
            try
            {
                // The output must be a JSON array of strings. Anything else throws and takes the
                // plain-text path below.
                results = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(pythonOutput);
            }
            catch
            {
                string txt = Time_newline(pythonOutput);
                Dictionary<string,object> txt2 = new Dictionary<string, object>();
                
                txt2.Add("value", txt);
                result.Add(txt2);
                return result;
          
            }
            // A literal JSON null deserializes to null, so the caller receives null rather than an
            // empty list.
            if (results == null)
            {
                return null;
            }
            foreach (var s in results)
            {
                // Each string must itself hold a JSON object. Otherwise the exception is not
                // caught here and reaches the caller.
                Dictionary<string, object> datadict = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(s);
                Dictionary<string, object> newdata = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> kvp in datadict)
                {
                    // Only object values are converted at this level. A top-level array value is
                    // kept as its JArray.
                    if (kvp.Value != null && kvp.Value.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                    {
                        Dictionary<string, object> attr = Jobject_to_object(kvp.Value as JObject);
                        newdata.Add(kvp.Key, attr);
                    }
                    else
                    {
                        newdata.Add(kvp.Key, kvp.Value);
                    }
                }
                result.Add(newdata);
            }
            return result;
          
            
        }

        /// <summary>
        /// Turns an array into an index-keyed dictionary, so [1,{"a":2}] becomes
        /// {"[0]":1,"[1]":{"a":2}}. The name parameter is only handed on to nested arrays.
        /// </summary>
        private Dictionary<string,object> Jobject_to_List(JArray attr,string name)
        { 
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (var item in attr)
            {
                // Each element is keyed by its index, "[0]", "[1]" and so on.
                string key = string.Format("[{0}]", result.Count);
                if (item.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                {
                    Dictionary<string, object> itemsresult = Jobject_to_object(item as JObject);
                    result.Add(key, itemsresult);
                }
                else if (item.GetType() == typeof(Newtonsoft.Json.Linq.JArray)) result.Add(key, Jobject_to_List(item as JArray, name));
                else result.Add(key, (item as JValue)?.Value);

            }
            return result;
        }

        /// <summary>
        /// Mirrors the object's nesting. Leaf values become their plain CLR value, and a JSON null
        /// becomes null.
        /// </summary>
        private Dictionary<string,object> Jobject_to_object(JObject attr)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            foreach (var item in attr)
            {
                if (item.Value != null && item.Value.GetType() == typeof(Newtonsoft.Json.Linq.JObject))
                {
                    Dictionary<string, object> itemresult = Jobject_to_object(item.Value as JObject);
                    result.Add(item.Key, itemresult);
                }
                else if (item.Value != null && item.Value.GetType() == typeof(Newtonsoft.Json.Linq.JArray))
                {
                    var v1 = item.Value as JArray;
                    Dictionary<string, object> itemresult = Jobject_to_List(v1, item.Key);
                    result.Add(item.Key, itemresult);
                }
                else
                {
                    result.Add(item.Key, (item.Value as JValue)?.Value);

                }
            }
            return result;
        }
    }
    

}
