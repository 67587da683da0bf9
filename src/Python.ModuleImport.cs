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
        /// Builds one designer template per module-level function, then one per method of each
        /// class, in that order. The designer is told when the work starts and, just before
        /// returning, when it ends.
        /// </summary>
        public List<Template> Get_functions_from_module(string module)
        {
            OnBackgroundProcessStarted(new StepEventArgs());

            List<Template> results = new List<Template>();

            // Python.NET needs the GIL for every Python object, so all use of getter, code and
            // defaults stays inside this block.
            using (Py.GIL())
            {
                using var scope = Py.CreateScope();
                scope.Import("inspect");
                scope.Import("ast");
                scope.Import("json");

                dynamic codeModule = Py.Import("BPMN_RPA.Scripts.Code");
                dynamic code = codeModule.Code();
                // The result is used as a pair: index 0 holds the class nodes and index 1 the
                // function nodes.
                dynamic getter = code.get_functions_from_module(module);

                scope.Set("retn", getter);

                scope.Exec(@"
totalclasses = len(retn[0])
totalfunctions = len(retn[1])
");
                int count = scope.Get<int>("totalclasses");
                int functioncount = scope.Get<int>("totalfunctions");

                // The whole path is kept unless it runs through BPMN_RPA\Scripts\. In that case
                // only the file name is kept, so "...\BPMN_RPA\Scripts\Excel.py" gives "Excel.py".
                string classname = module.FirstCharToUpper();

                if (classname.Contains(@"BPMN_RPA\Scripts\"))
                    classname = classname.Split(@"\").Last();

                // Functions of workflowengine.py get an empty category and module.
                if (classname.Split(@"\").Last().ToLower() == "workflowengine.py")
                    classname = "";

                // load functions
                if (functioncount > 0)
                {

                    foreach (var k in getter[1])
                    {
                        string name = k.name.ToString();
                        string label = "";
                        string desc = "";

                        // A docstring that cannot be read leaves desc empty, so the template then
                        // gets no output variable.
                        try
                        {
                            desc = ((PyObject)code.get_docstring_from_code(module, name, "", "")).As<string>();
                        }
                        catch
                        {
                        }

                        Template template = new Template
                        {
                            category = classname,
                            name = name.FirstCharToUpper(),
                            label = name.FirstCharToUpper().Replace("_", " "),
                            type = "shape",
                            fields = new ExpandoObject(),
                            description = desc
                        };
                        template.fields.IsStart = false;
                        template.fields.module = classname;

                        template.fields.function = k.name.ToString();

                        // For a module-level __init__, label becomes "__init__" so the
                        // default-parameter lookup gets a value. For any other function, label
                        // stays empty.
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
                                string outvar = Get_var_Name(k.name.ToString());

                                template.fields.output_variable = outvar;
                            }
                        }

                        // If the defaults cannot be read, the template is still added, just
                        // without default inputs.
                        try
                        {

                            dynamic defaults = codeModule.get_default_input_parameters(module, label, k.name.ToString());

                            foreach (var args in defaults)
                            {
                                string f0 = args[0].ToString();

                                // self is never exposed as an input field. Every other default is
                                // stored as a string field named after its parameter.
                                if (f0 != "self")
                                {
                                    var correctedDict = (IDictionary<string, object>)template.fields;
                                    correctedDict[f0] = args[1].ToString();
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }

                        results.Add(template);
                    }
                }

                if (count > 0)
                {
                    foreach (var p in getter[0])
                    {
                        string p0 = p.name.ToString();

                        foreach (var member in p.body)
                        {
                            try
                            {
                                // A class whose body is a pass statement yields no templates.
                                // break ends the scan of that class body.
                                if (member.ToString().StartsWith("<_ast.Pass "))
                                    break;

                                // Any error for one member skips only that member, and the rest of
                                // the class is still scanned.
                                string memberName = member.name.ToString();

                                string desc = code.get_docstring_from_code(module, memberName, "", p0).ToString();

                                Template template = new Template
                                {
                                    category = p0.FirstCharToUpper().Replace(".py", ""),
                                    name = memberName.FirstCharToUpper().Replace("_", " "),
                                    label = memberName.FirstCharToUpper().Replace("_", " "),
                                    type = "shape",
                                    fields = new ExpandoObject(),
                                    description = desc
                                };
                                template.fields.IsStart = false;
                                template.fields.module = classname;

                                // add class
                                ((IDictionary<string, object>)template.fields)["class"] = p0.FirstCharToUpper().Replace(".py", "");

                                if (memberName != "__init__")
                                {
                                    template.fields.function = member.name.ToString();

                                    ((IDictionary<string, object>)template.fields)["class"] = "%" + p0.ToLower().Replace(".py", "") + "%";

                                    if (desc.ToLower().Contains("return:") || desc.ToLower().Contains("returns"))
                                    {
                                        string outvar = Get_var_Name(member.name.ToString());

                                        template.fields.output_variable = outvar;
                                    }
                                }
                                else
                                {
                                    // The constructor template is named after the class. Its
                                    // output_variable, for example "%excel.py%" for p0 "Excel.py",
                                    // holds the created instance.
                                    template.name = "Initialize " + p0.FirstCharToUpper().Replace("_", " ");
                                    template.fields.output_variable = "%" + p0.ToLower() + "%";
                                    template.label = template.name;
                                }

                                try
                                {

                                    dynamic defaults = codeModule.get_default_input_parameters(module, p0, member.name.ToString());

                                    foreach (var args in defaults)
                                    {
                                        string f0 = args[0].ToString();

                                        if (f0 != "self")
                                        {
                                            var correctedDict = (IDictionary<string, object>)template.fields;
                                            correctedDict[f0] = args[1].ToString();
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

                OnBackgroundProcessEnded(new StepEventArgs());

                return results;
            }
        }
    }

}
