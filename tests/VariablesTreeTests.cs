/*
 * Checks that TreeNode.CreateTree turns a variable dictionary into a tree, using a recursive
 * Describe that writes each node as Name=Value followed by its children in parentheses.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BPMN_RPA_Studio;
using Xunit;

public class VariablesTreeTests
{
    private static string Describe(TreeNode node)
    {
        return node.Name + "=" + node.Value + (node.Children.Count > 0 ? "(" + string.Join(" ", node.Children.Select(Describe)) + ")" : "");
    }

    [Fact]
    public void Json_text_list_and_nested_dictionary_become_named_children()
    {
        var variables = new Dictionary<string, object>
        {
            { "%person%", "{\"name\": \"Ann\", \"age\": 30}" },
            { "%list%", new ArrayList { "a", "b" } },
            { "%nested%", new Dictionary<string, object> { { "x", 1 } } }
        };

        var tree = TreeNode.CreateTree(variables);

        // The JSON text is split into fields, the two-item list gets the value [2] with
        // index-named children, and the root has an empty value.
        Assert.Equal("Variable values=(%person%=(name=Ann age=30) %list%=[2]([0]= [1]=) %nested%=(x=1))", Describe(tree));
    }
}
