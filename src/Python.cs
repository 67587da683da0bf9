/*
 * Reads a workflow file through a Python workflow engine using Python.NET and turns its steps into
 * C# dictionaries. Get_flow holds the GIL, opens the file, serializes each step's attributes to
 * JSON inside a Python scope, deserializes them, keeps only entries with a "type" key and passes
 * the list to Remove_Non_Connected_Nodes. It raises BackgroundProcessStarted on entry and
 * BackgroundProcessEnded just before that final pass. Dyn2Dict separately copies an object's
 * reflected properties into a dictionary.
 */
using System;
using System.Collections.Generic;
using Python.Runtime;
using Newtonsoft.Json;
using System.Windows;

namespace BPMN_RPA_Studio
{
    public partial class Python
    {
        public IDictionary<string, object> retn = new Dictionary<string, object>();

        public StepEventArgs ErrorArgs;
      
       

        public event EventHandler<StepEventArgs> BackgroundProcessEnded;
        public event EventHandler<StepEventArgs> BackgroundProcessStarted;
        public event EventHandler<StepEventArgs> StepFinished;
        public event EventHandler<StepEventArgs> StepStarted;
        public event EventHandler<StepEventArgs> StepError;

       

        public Python()
        {
            Prepare_python();         
        }


        


        public Dictionary<string, dynamic> Dyn2Dict(dynamic dynObj)
        {
            Dictionary<string, dynamic> dyDict = new Dictionary<string, dynamic>();

            foreach (System.ComponentModel.PropertyDescriptor descriptor in System.ComponentModel.TypeDescriptor.GetProperties(dynObj))
            {
                string name = descriptor.Name;
                dynamic value = descriptor.GetValue(dynObj);

                dyDict.Add(name, value);

            }


            return dyDict;

        }


        

        public List<Dictionary<string, object>> Get_flow(string filename, dynamic? mdl = null, PyModule? scope=null)
        {
            OnBackgroundProcessStarted(new StepEventArgs());

            // All Python calls, including disposal of a scope created here, run while this GIL
            // block is held.
            using (Py.GIL())
            {

                // A caller can pass an already imported module to skip the import.
                if (mdl == null)
                {
                    mdl = Py.Import("BPMN_RPA.WorkflowEngine");

                }




                dynamic workflow = mdl.WorkflowEngine();

                dynamic fil = workflow.open(filename);

                dynamic flow = workflow.get_flow(fil);

                using PyModule created = scope == null ? Py.CreateScope() : null;
                // With no caller scope, a temporary one is created and disposed when the GIL block
                // ends. A supplied scope stays open and keeps the "steps" and "retn" variables set
                // below.
                if (scope == null)
                {
                    scope = created;
                }

                //pass elements as objects
                scope.Set("steps", flow);

                scope.Import("json");

                //clean elements into json strings
                scope.Exec(@"retn=[]
for step in steps:
    retn.append(json.dumps(step.__dict__))
print(retn)");

                dynamic jsonSteps = scope.Get("retn");


                List <Dictionary<string,dynamic>> retn = new();

                // Each element is a JSON string of one step's attributes. An entry like
                // {"name":"x"} has no "type" and is dropped, while {"type":"task",...} is kept.
                foreach (dynamic jsonstring in jsonSteps)
                {
                    Dictionary<string, dynamic> dictJson = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(jsonstring.ToString());

                    //skip non-steps
                    if (dictJson.ContainsKey("type"))

                        retn.Add(dictJson);

                }

                

                OnBackgroundProcessEnded(new StepEventArgs());

                retn = Remove_Non_Connected_Nodes(retn);


                return retn;
            }
        }



    }
}
