/*
 * Event data for a workflow step, carrying its id, name, results, properties, and the engine and
 * step objects, which are typed dynamic so member access is checked only at run time.
 */
using System;
using System.Collections.Generic;
namespace BPMN_RPA_Studio
{
    public class StepEventArgs : EventArgs
    {
        public string Results { get; set; }
        public string StepId { get; set; }
        public string StepName { get; set; }
        public dynamic WorkflowEngine { get; set; }
        public IDictionary<string, dynamic> Properties { get; set; }
        public dynamic CurrentStep { get; set; }

        public StepEventArgs()
        {

        }
    }
}
