/*
 * Template describes one building block of a workflow diagram: its category, description, label,
 * name, type and icon, plus a dynamic bag of fields the block carries. The constructor puts an
 * IsStart member set to false into every new instance's fields. Create_standard_shapes then builds
 * the fixed set of built-in blocks in a set order. It covers a loop check, start and end events,
 * comparison checks, value and input helpers, file deletion, two gateways, two exit events and
 * keyboard actions. For most blocks it adds further field members such as function, module and
 * parameter slots. ToString returns the label, so code that shows a Template as a string shows its
 * label.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace BPMN_RPA_Studio
{
    public class Template
    {
        public string category;
        public string description;
        /// <summary>
        /// An ExpandoObject typed as dynamic gets a member the first time that member is assigned.
        /// Reading a member that was never assigned fails at runtime rather than at compile time.
        /// The initializer runs for every instance, so each Template gets its own bag rather than a
        /// shared one.
        /// </summary>
        public dynamic fields = new ExpandoObject();
        public string label;
        public string name;
        public string type;
        /// <summary>
        /// Any template that never assigns icon keeps "task". In the list below that is the loop
        /// check, the comparison checks, Create variable, Delete file, Get input parameter and Send
        /// keys. The rest override it with "event" or a gateway name.
        /// </summary>
        public string icon = "task";

        /// <summary>
        /// The method returns a new list of 22 templates on each call, in the order they are added.
        /// It reads no state of the instance it is called on, so any Template, even a fresh one,
        /// can produce the list.
        /// </summary>
        public List<Template> Create_standard_shapes()
        {
            var templates = new List<Template>();
            // One local variable is reused for every entry. Each block starts with a new Template,
            // so reassigning the variable leaves the objects already in the list untouched.
            // Members of the dynamic fields bag are set as statements after the object
            // initializer, not inside it.
            var template = new Template()
            {
                name = "More loopitems?"
            };

            // label is copied from name only after the initializer has set name, so both hold the
            // same text for this entry.
            template.label = template.name;
            template.description = "Check if there are more items to loop, or it has reached the end. \n\n" +
                                   " loop_variable: The name of the loopvariable to check. \n" +
                                   "Return: True: the variable has more items to loop, False: the loop must end.";
            // Only function is set for this entry, with no module member. The comparison entries
            // below add a module of "Compare.py" next to their function.
            template.fields.function = "loop_items_check";
            // Parameter members start as empty strings, so the member exists in the bag with no
            // value yet.
            template.fields.loop_variable = "";
            template.type = "shape";
            template.category = "Loop";
            templates.Add(template);
            template = new Template()
            {
                description = "Start event.", label = "Start",
                name = "start", type = "shape", icon = "event", category = "Main"
            };
            // This overrides the false that the constructor stored. The start event is the only
            // entry in this list whose IsStart is true.
            template.fields.IsStart = true;
            templates.Add(template);
            template = new Template()
            {
                description = "End event.", label = "End",
                name = "end", type = "shape", icon = "event", category = "Main"
            };
            // The end event adds no function or module. Its fields hold only the IsStart false
            // member from the constructor.
            templates.Add(template);
            template = new Template()
            {
                name = "Does 1st item contain 2nd item?"
            };

            template.label = template.name;
            template.description = "Check if item 1 contains item2.\n\n" +
                                   "item1: The first object.\n" +
                                   "item2: The second object.\n" +
                                   "Return: True or False";
            // The Compare.py entries follow one pattern: a function name, one or two empty
            // parameter members, and the module name. The parameter member names used in fields
            // are the ones set here, whatever the description text lists.
            template.fields.function = "item1_contains_item2";
            template.fields.first_item = "";
            template.fields.module = "Compare.py";
            template.fields.second_item = "";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Does List contain any items?"
            };

            template.label = template.name;
            template.description = "Check if a list contains items.\n\n" +
                                   "list_object: The list object to check.\n" +
                                   "Return: True or False.";
            template.fields.function = "does_list_contain_any_items";
            template.fields.list_object = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Does List contain item?"
            };

            template.label = template.name;
            template.description = "Check if a list contains items.\n\n" +
                                   "list_object: The list object to check.\n" +
                                   "Return: True or False.";
            template.fields.function = "does_list_contain_item";
            template.fields.list_object = "";
            template.fields.Item = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is DateTime less or equal to interval?"
            };

            template.label = template.name;
            template.description = "Check if the interval of a date-time is less or equal than the given amount of seconds compared to now.\n\n" +
                                   "date_time: The datetime object.\n" +
                                   "interval_in_seconds: The interval in seconds.\n" +
                                   "Return: Boolean True or False.";
            // Both parameters of this entry are stored as empty strings, including the interval
            // that the description gives in seconds.
            template.fields.function = "is_time_number_of_seconds_ago";
            template.fields.interval_in_seconds = "";
            template.fields.date_Time = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is 1st item equal to 2nd item?"
            };

            template.label = template.name;
            template.description = "Compare two items and check if they are equal.\n\n" +
                                   "first_item: The first item to compare.\n" +
                                   "second_item: The second item to compare.\n" +
                                   "Return: Boolean True or False.";
            template.fields.function = "is_first_item_equal_to_second_item";
            template.fields.first_item = "";
            template.fields.second_item = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is 1st item greater than or equal to 2nd item?"
            };

            template.label = template.name;
            template.description = "Check if first item is greater or equal to second item.\n\n" +
                                   "first_item: The first item to compare.\n" +
                                   "second_item: The second item to compare\n" +
                                   "Return: Boolean True or False.";
            template.fields.function = "is_first_item_greater_or_equal_than_second_item";
            template.fields.first_item = "";
            template.fields.second_item = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is 1st item greater than 2nd item?"
            };

            template.label = template.name;
            template.description = "Check if first item is greater than second item.\n\n" +
                                   "first_item: The first item to compare.\n" +
                                   "second_item: The second item to compare.\n" +
                                   "Return: Boolean True or False.";
            template.fields.function = "is_first_item_greater_than_second_item";
            template.fields.first_item = "";
            template.fields.second_item = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is 1st item less than or equal to 2nd item?"
            };

            template.label = template.name;
            template.description = "Check if first item is less or equal to second item.\n\n" +
                                   "first_item: The first item to compare.\n" +
                                   "second_item: The second item to compare.\n" +
                                   "Return: Boolean True or False.";
            template.fields.function = "is_first_item_less_or_equal_than_second_item";
            template.fields.first_item = "";
            template.fields.second_item = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is 1st item less than 2nd item?"
            };

            template.label = template.name;
            template.description = "Check if first item is less than second item.\n\n" +
                                   "first_item: The first item to compare.\n" +
                                   "second_item: The second item to compare.\n" +
                                   "Return: Boolean True or False.";
            template.fields.function = "is_first_item_less_than_second_item";
            template.fields.first_item = "";
            template.fields.second_item = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Is object empty?"
            };

            template.label = template.name;
            template.description = "Check if an item is empty.\n\n" +
                                   "item: The item to check.\n" +
                                   "Return: Boolean True or False.";
            template.fields.function = "is_object_empty";
            template.fields.inspected_object = "";
            template.fields.module = "Compare.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Create variable"
            };

            template.label = template.name;
            template.description = "Function for returning a value to the WorkflowEngine.\n\n" +
                                   "Value: Any value.\n" +
                                   "Convert_to_list: Optional." +
                                   "Indicator whether to try to convert the value to a List.\n" +
                                   "Return: The original input value.";
            template.fields.function = "value_to_variable";
            // Flags such as convert_to_list are stored as the string "False", not as a bool.
            // IsStart is the only bool member that the code here sets.
            template.fields.convert_to_list = "False";
            // output_variable starts as the literal text "%variable%", as shown, rather than an
            // empty string.
            template.fields.output_variable = "%variable%";
            template.fields.value = "";
            template.fields.module = "Set_value.py";
            template.type = "shape";
            template.category = "Compare";
            templates.Add(template);
            template = new Template()
            {
                name = "Delete file"
            };

            template.label = template.name;
            template.description = "Remove a file (same as unlink()).\n" +
                                   "If dir_fd is not None, it should be a file descriptor open to a directory, and path should be relative; " +
                                   "path will then be relative to that directory. dir_fd may not be implemented on your platform. " +
                                   "If it is unavailable, using it will raise a NotImplementedError.";
            // Unlike the other entries, module here is "os" with no ".py" file name, and function
            // is "remove".
            template.fields.function = "remove";
            template.fields.path = "";
            template.fields.module = "os";
            template.type = "shape";
            template.category = "System";
            templates.Add(template);
            // Both gateways leave name null and use the gateway's own name as type instead of
            // "shape". They still set label, so ToString returns text for them.
            template = new Template()
            {
                description = "Exclusive Gateway.", label = "Exclusive Gateway",
                name = null, type = "Exclusive Gateway", icon = "exclusive gateway", category = "Main"
            };
            // The gateway entries have only the IsStart member in fields, with no function or
            // module.
            templates.Add(template);
            template = new Template()
            {
                description = "Parallel Gateway.",
                label = "Parallel Gateway",
                name = null,
                type = "Parallel Gateway",
                icon = "parallel gateway",
                category = "Main"
            };
            templates.Add(template);
            // Both exit entries set name and label directly to the same text. Like the start and
            // end events, they add no function or module to fields.
            template = new Template()
            {
                description = "Exit flow with code NOT OK (-1).",
                label = "Exit with code Not OK",
                name = "Exit with code Not OK",
                type = "shape",
                icon = "event",
                category = "Main"
            };
            templates.Add(template);
            template = new Template()
            {
                description = "Exit flow with code OK (0).",
                label = "Exit with code OK",
                name = "Exit with code OK",
                type = "shape",
                icon = "event",
                category = "Main"
            };
            templates.Add(template);
            template = new Template()
            {
                name = "Get input parameter"
            };

            template.label = template.name;
            template.description = "Returns the input parameter that was given when creating an instance of the WorkflowEngine.\n\n" +
                                   "As_dictionary: Optional." +
                                   "Indicator whether to treat the given input as a dictionary object" +
                                   "(string to dict).\n" +
                                   "Return: The input_parameter that was given when creating an " +
                                   "instance of the WorkflowEngine";
            // This entry has a function and an output_variable of "%input%" but no module member.
            // The as_dictionary flag follows the same string "False" convention.
            template.fields.function = "get_input_parameter";
            template.fields.output_variable = "%input%";
            template.fields.as_dictionary = "False";
            template.type = "shape";
            template.category = "Main";
            templates.Add(template);
            template = new Template()
            {
                name = "Send keys"
            };

            template.label = template.name;
            template.description = "Send keystrokes to the active window.";
            template.fields.function = "sendkeys";
            // The interval is stored as the string "0.05", not a number, like the other parameter
            // values in this method.
            template.fields.interval = "0.05";
            template.fields.module = "Keyboard.py";
            template.fields.text = "";
            template.type = "shape";
            template.category = "Keyboard";
            templates.Add(template);
            template = new Template()
            {
                name = "Wait for Hotkey"
            };

            template.label = template.name;
            template.description = "Wait for a specific hotkey combination to be pressed.";
            template.fields.function = "wait_for_hotkey";
            template.fields.alt = "False";
            template.fields.ctrl = "False";
            template.fields.shift = "False";
            template.fields.key = "";
            template.fields.module = "Keyboard.py";
            template.type = "shape";
            template.category = "Keyboard";
            // icon is assigned after the fields, replacing the default "task" with "event". It is
            // the only Keyboard entry with a non-default icon.
            template.icon = "event";
            templates.Add(template);

            // Callers get the entries in insertion order, from the loop check first to Wait for
            // Hotkey last.
            return templates;
        }

        /// <summary>
        /// Setting IsStart here means every Template, whether built by the method above or created
        /// elsewhere, can have fields.IsStart read without a runtime member-lookup failure.
        /// </summary>
        public Template()
        {
            fields.IsStart = false;
        }

        /// <summary>
        /// The result is null for a Template whose label was never assigned. All 22 entries built
        /// by Create_standard_shapes set a label.
        /// </summary>
        public override string ToString()
        {
            return label;
        }
    }
}
