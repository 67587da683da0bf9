/*
 * Holds the item carried by a diagram item-added event.
 */
namespace BPMN_RPA_Studio
{
    public class DiagramItemAddedEventArgs
    {
        public object AddedItem;
    }
}
