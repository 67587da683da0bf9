/*
 * Holds one error's category, icon, message text and step ID.
 */
namespace BPMN_RPA_Studio
{
    public class ErrorMessage
    {
        public string Category;
        public string Icon;
        public string Message;
         public string StepID;
   }
}
