namespace BPMN_RPA_Studio
{
    // Python Functions
    public partial class Python
    {
    }
}
