/*
 * Builds workflow shape templates from a Python module by asking the Python helper in
 * BPMN_RPA.Scripts.Code for the module's class and function nodes. Each top-level function and
 * each class member becomes a Template whose dynamic fields carry module, function, class, output
 * variable and default parameter values. The method raises a started event, does all Python work
 * while holding the GIL, and raises an ended event before returning. Functions are added before
 * class members, and errors while reading docstrings, defaults or a single member are swallowed so
 * that the rest of the module is still scanned.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Python.Runtime;

namespace BPMN_RPA_Studio
{
    public partial class Python
    {
        /// <summary>
        /// The module argument is passed unchanged to every Python helper call, and a copy of it
        /// becomes the category of function templates and the module field of every template.
        /// </summary>
        public List<Template> Get_functions_from_module(string module)
        {
            OnBackgroundProcessStarted(new StepEventArgs());

            List<Template> results = new List<Template>();

            // Python.NET needs the GIL for every Python object, so all use of nodes, code and
            // defaults stays inside this block.
            using (Py.GIL())
            {
                using var scope = Py.CreateScope();
                scope.Import("inspect");
                scope.Import("ast");
                scope.Import("json");

                dynamic codeModule = Py.Import("BPMN_RPA.Scripts.Code");
                dynamic code = codeModule.Code();
                // The result is used as a pair: element 0 holds class nodes, element 1 holds
                // function nodes; each node exposes name, and class nodes also expose body.
                dynamic nodes = code.get_functions_from_module(module);

                scope.Set("retn", nodes);

                // The counts are taken in Python with len because nodes is a Python object;
                // scope.Get then converts them to int.
                scope.Exec(@"
totalclasses = len(retn[0])
totalfunctions = len(retn[1])
");
                int classcount = scope.Get<int>("totalclasses");
                int functioncount = scope.Get<int>("totalfunctions");

                string modulename = module.FirstCharToUpper();

                // For example, a path ending in BPMN_RPA\Scripts\Excel.py is cut to "Excel.py";
                // other paths keep their full text.
                if (modulename.Contains(@"BPMN_RPA\Scripts\"))
                    modulename = modulename.Split(@"\").Last();

                // The workflow engine module gets an empty category and module field.
                if (modulename.Split(@"\").Last().ToLower() == "workflowengine.py")
                    modulename = "";

                // load functions
                if (functioncount > 0)
                {

                    foreach (var functionnode in nodes[1])
                    {
                        string name = functionnode.name.ToString();
                        // label stays empty for ordinary functions; only __init__ sets it, and it
                        // is passed as the class argument when reading default parameters.
                        string label = "";
                        string desc = "";

                        try
                        {
                            // If the docstring lookup throws, desc stays empty, so the template
                            // has no description and no output_variable.
                            desc = ((PyObject)code.get_docstring_from_code(module, name, "", "")).As<string>();
                        }
                        catch
                        {
                        }

                        // name keeps underscores while label swaps them for spaces: "read_file"
                        // gives name "Read_file" and label "Read file".
                        Template template = new Template
                        {
                            category = modulename,
                            name = name.FirstCharToUpper(),
                            label = name.FirstCharToUpper().Replace("_", " "),
                            type = "shape",
                            fields = new ExpandoObject(),
                            description = desc
                        };
                        template.fields.IsStart = false;
                        template.fields.module = modulename;

                        template.fields.function = functionnode.name.ToString();

                        // Because the first character is an underscore, FirstCharToUpper leaves
                        // "__init__" as is, so the name becomes "Initialize   init  " and
                        // output_variable becomes "%__init__%".
                        if (name == "__init__")
                        {
                            template.name = "Initialize " + name.FirstCharToUpper().Replace("_", " ");

                            label = name;

                            template.fields.output_variable = "%" + name.ToLower() + "%";

                            template.label = template.name;
                        }
                        else
                        {
                            //read description
                            if (desc.ToLower().Contains("return:") || desc.ToLower().Contains("returns"))
                            {
                                string outvar = Get_var_Name(functionnode.name.ToString());

                                template.fields.output_variable = outvar;
                            }
                        }

                        try
                        {

                            // Each item is read as a pair of parameter name and default value.
                            // Every parameter except self becomes a string field keyed by its
                            // name, replacing any field of the same name set above.
                            dynamic defaults = codeModule.get_default_input_parameters(module, label, functionnode.name.ToString());

                            foreach (var args in defaults)
                            {
                                string parameter = args[0].ToString();

                                if (parameter != "self")
                                {
                                    var fields = (IDictionary<string, object>)template.fields;
                                    fields[parameter] = args[1].ToString();
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        results.Add(template);
                    }
                }

                if (classcount > 0)
                {
                    foreach (var classnode in nodes[0])
                    {
                        string classname = classnode.name.ToString();

                        foreach (var member in classnode.body)
                        {
                            try
                            {
                                // Members are recognised as a pass statement by their text form;
                                // meeting one stops the scan of the rest of this class's members.
                                if (member.ToString().StartsWith("<_ast.Pass "))
                                    break;

                                string memberName = member.name.ToString();

                                // Unlike the function path, a failure here skips the whole member
                                // through the outer catch.
                                string desc = code.get_docstring_from_code(module, memberName, "", classname).ToString();

                                // The category is the class name with its first letter raised and
                                // ".py" removed.
                                Template template = new Template
                                {
                                    category = classname.FirstCharToUpper().Replace(".py", ""),
                                    name = memberName.FirstCharToUpper().Replace("_", " "),
                                    label = memberName.FirstCharToUpper().Replace("_", " "),
                                    type = "shape",
                                    fields = new ExpandoObject(),
                                    description = desc
                                };
                                template.fields.IsStart = false;
                                template.fields.module = modulename;

                                // add class
                                ((IDictionary<string, object>)template.fields)["class"] = classname.FirstCharToUpper().Replace(".py", "");

                                // Methods point their class field at the instance variable
                                // instead: for classname "Excel.py" it becomes "%excel%", while
                                // the constructor keeps "Excel".
                                if (memberName != "__init__")
                                {
                                    template.fields.function = member.name.ToString();

                                    ((IDictionary<string, object>)template.fields)["class"] = "%" + classname.ToLower().Replace(".py", "") + "%";

                                    if (desc.ToLower().Contains("return:") || desc.ToLower().Contains("returns"))
                                    {
                                        string outvar = Get_var_Name(member.name.ToString());

                                        template.fields.output_variable = outvar;
                                    }
                                }
                                else
                                {
                                    // The constructor template is named after the class. Its
                                    // output_variable, for example "%excel.py%" for classname "Excel.py",
                                    // holds the created instance.
                                    template.name = "Initialize " + classname.FirstCharToUpper().Replace("_", " ");
                                    template.fields.output_variable = "%" + classname.ToLower() + "%";
                                    template.label = template.name;
                                }

                                try
                                {

                                    // For class members the class name, not the label, is passed
                                    // as the second argument.
                                    dynamic defaults = codeModule.get_default_input_parameters(module, classname, member.name.ToString());

                                    foreach (var args in defaults)
                                    {
                                        string parameter = args[0].ToString();

                                        if (parameter != "self")
                                        {
                                            var fields = (IDictionary<string, object>)template.fields;
                                            fields[parameter] = args[1].ToString();
                                        }
                                    }

                                }
                                catch (Exception)
                                {
                                }

                                results.Add(template);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }

                // Reached only after both loops finish inside the GIL block, so the ended event
                // follows the last template.
                OnBackgroundProcessEnded(new StepEventArgs());

                return results;
            }
        }
    }

}
