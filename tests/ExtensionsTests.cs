/*
 * Checks that RemoveFirstAndLastCharacter turns %name% into name.
 */
using BPMN_RPA_Studio;
using Xunit;

public class ExtensionsTests
{
    [Fact]
    public void First_and_last_character_are_removed()
    {
        Assert.Equal("name", "%name%".RemoveFirstAndLastCharacter());
    }
}
