/*
 * Tests the Python-backed parts of the Python class against an initialised engine, using sample
 * files from the data folder next to the test build. PythonEngineFixture prepares the engine once
 * for PythonTests, which covers module import, flow import and script creation. PythonRuleTests
 * takes no fixture; it checks output parsing and node filtering on values built inside its tests.
 */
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
        // Four levels up from the test output folder leads to the stubs folder.
        string stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "stubs"));
        Runtime.PythonDLL = Environment.GetEnvironmentVariable("PYTHONNET_PYDLL");
        PythonEngine.Initialize();
        // Inserting at index 0 lets modules in stubs come before any others of the same name.
        PythonEngine.Exec($"import sys; sys.path.insert(0, r'{stubs}')");
        // Releases the lock held by the initialising thread, so that tests running on other
        // threads can take it.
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

        // Module functions come first, then the class constructor and its methods; underscores in
        // a name become spaces in the label, so Get_total is shown as Get total.
        Assert.Equal(new[] { "Get_total", "Initialize Calculator", "Add" }, templates.Select(t => t.name));
        Assert.Equal(new[] { "Get total", "Initialize Calculator", "Add" }, templates.Select(t => t.label));
        var total = (IDictionary<string, object>)templates[0].fields;
        // The output variable is the function name's last word wrapped in percent signs.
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

        // The flow file's loose shape is absent, and the shapes come before the connectors.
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

public class PythonRuleTests
{
    [Fact]
    public void Python_output_gives_a_dictionary_per_json_object_text_else_the_text_as_value()
    {
        var python = new BPMN_RPA_Studio.Python();

        var objects = python.Get_python_output("""["{\"a\": 1, \"b\": {\"c\": \"d\"}}", "{\"e\": null}"]""");
        Assert.Equal(2, objects.Count);
        // Whole numbers come back as long.
        Assert.Equal(1L, objects[0]["a"]);
        Assert.Equal("d", Assert.IsType<Dictionary<string, object>>(objects[0]["b"])["c"]);
        Assert.Null(objects[1]["e"]);

        var items = (Dictionary<string, object>)Assert.Single(python.Get_python_output("""["{\"a\": {\"items\": [{\"x\": 1}, {\"x\": 2}, 3]}}"]"""))["a"];
        var list = Assert.IsType<Dictionary<string, object>>(items["items"]);
        // A list turns into a dictionary keyed [0], [1] and so on, and a plain item stays a plain
        // value.
        Assert.Equal(new object[] { 1L, 2L, 3L }, new object[] { ((Dictionary<string, object>)list["[0]"])["x"], ((Dictionary<string, object>)list["[1]"])["x"], list["[2]"] });

        var text = Assert.Single(python.Get_python_output("12:00:01: start 12:00:02: end"));
        // Text that is not JSON gives a single entry under value, with a line break before each
        // time stamp.
        Assert.Equal("\n12:00:01: start \n12:00:02: end", text["value"]);

        // Output of null gives null, not an empty list.
        Assert.Null(python.Get_python_output("null"));
    }

    [Fact]
    public void Unconnected_shapes_are_dropped_and_only_flow_starts_stay_starts()
    {
        var steps = new List<Dictionary<string, object>>
        {
            new() { { "id", "a" }, { "type", "shape" }, { "IsStart", true } },
            new() { { "id", "b" }, { "type", "shape" }, { "IsStart", true }, { "name", "B" } },
            new() { { "id", "loose" }, { "type", "shape" }, { "IsStart", false }, { "name", "Loose" } },
            new() { { "id", "c" }, { "type", "connector" }, { "source", "a" }, { "target", "b" } }
        };

        var result = new BPMN_RPA_Studio.Python().Remove_Non_Connected_Nodes(steps);

        Assert.Equal(new[] { "a", "b", "c" }, result.Select(s => (string)s["id"]));
        // The first start shape, which had no name, is renamed start.
        Assert.Equal("start", result[0]["name"]);
        Assert.True((bool)result[0]["IsStart"]);
        // Shape b is the target of a connector, so it loses its start mark.
        Assert.False((bool)result[1]["IsStart"]);
    }
}
