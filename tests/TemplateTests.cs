/*
 * Checks the standard shapes from Template.Create_standard_shapes: exactly one start shape, named
 * start; two gateways whose names are null but whose ToString gives their labels; and ten Compare
 * shapes besides Create variable, each using Compare.py.
 */
using System.Collections.Generic;
using System.Linq;
using BPMN_RPA_Studio;
using Xunit;

public class TemplateTests
{
    [Fact]
    public void Standard_library_has_one_start_nameless_gateways_and_compare_blocks_in_Compare_py()
    {
        var templates = new Template().Create_standard_shapes();

        // fields is read both as a dynamic property for IsStart and as a string-keyed dictionary
        // for module.
        var starts = templates.Where(t => (bool)t.fields.IsStart).ToList();
        Assert.Equal("start", Assert.Single(starts).name);
        var gateways = templates.Where(t => t.type.EndsWith("Gateway")).ToList();
        Assert.Equal(new[] { "Exclusive Gateway", "Parallel Gateway" }, gateways.Select(t => t.ToString()));
        Assert.All(gateways, t => Assert.Null(t.name));
        var compares = templates.Where(t => t.category == "Compare" && t.name != "Create variable").ToList();
        Assert.Equal(10, compares.Count);
        Assert.All(compares, t => Assert.Equal("Compare.py", ((IDictionary<string, object>)t.fields)["module"]));
    }
}
