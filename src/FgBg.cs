/*
 * Holds three WPF brushes as public fields: background, foreground and highlight.
 */
using System.Windows;

namespace BPMN_RPA_Studio
{
    public class FgBg
    {
        public System.Windows.Media.Brush BackGround;
        public System.Windows.Media.Brush ForeGround;
        public System.Windows.Media.Brush Highlight;
        public FgBg() { }
    }
}
