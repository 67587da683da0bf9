using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BPMN_RPA_Studio;
using Python.Runtime;
using Xunit;

/// <summary>
/// Prepares the engine as Python.Prepare_python does on Windows: the library from PYTHONNET_PYDLL,
/// stubs/ on the module path, the engine initialised and the GIL released for other threads.
/// </summary>
public class PythonEngineFixture
{
    public PythonEngineFixture()
    {
        string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
        Runtime.PythonDLL = Environment.GetEnvironmentVariable("PYTHONNET_PYDLL");
        PythonEngine.Initialize();
        PythonEngine.Exec($"import sys; sys.path.insert(0, r'{stubs}')");
        PythonEngine.BeginAllowThreads();
    }
}

public class PythonTests : IClassFixture<PythonEngineFixture>
{
    private static string Data(string name) => Path.Combine(AppContext.BaseDirectory, "data", name);

    [Fact]
    public void Module_functions_and_class_members_become_templates()
    {
        var templates = new BPMN_RPA_Studio.Python().Get_functions_from_module(Data("sample_module.py"));

        Assert.Equal(new[] { "Get_total", "Initialize Calculator", "Add" }, templates.Select(t => t.name));
        Assert.Equal(new[] { "Get total", "Initialize Calculator", "Add" }, templates.Select(t => t.label));
        var total = (IDictionary<string, object>)templates[0].fields;
        Assert.Equal("%total%", total["output_variable"]);
        Assert.Equal("", total["amount"]);
        Assert.Equal("2", total["rate"]);
        var init = (IDictionary<string, object>)templates[1].fields;
        Assert.Equal("Calculator", init["class"]);
        Assert.Equal("%calculator%", init["output_variable"]);
        Assert.Equal("0", init["start"]);
        var add = (IDictionary<string, object>)templates[2].fields;
        Assert.Equal("%calculator%", add["class"]);
        Assert.Equal("add", add["function"]);
        Assert.Equal("", add["number"]);
    }

    [Fact]
    public void Imported_flow_drops_the_loose_shape_and_marks_the_start()
    {
        var steps = new BPMN_RPA_Studio.Python().Get_flow(Data("flow.flw"));

        Assert.Equal(new[] { "start-1", "step-a", "step-b", "conn-1", "conn-2" }, steps.Select(s => (string)s["id"]));
        Assert.Equal(new[] { true, false, false }, steps.Where(s => s.ContainsKey("IsStart")).Select(s => (bool)s["IsStart"]));
    }

    [Fact]
    public void Script_for_the_flow_is_written_into_the_folder()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;

        new BPMN_RPA_Studio.Python().create_script(Data("flow.flw"), folder);

        Assert.Contains(Data("flow.flw"), File.ReadAllText(Path.Combine(folder, "flow.py")));
    }

}
