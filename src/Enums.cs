/*
 * Declares two enums in the BPMN_RPA_Studio namespace; as no values are given, members number from
 * zero in the order listed.
 */
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.PropertyGrid;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Syncfusion.UI.Xaml.Diagram;
using System.Data.SqlClient;
using System.Windows.Forms;
using LibGit2Sharp;
using System.Windows.Interop;
using Syncfusion.Windows.Tools.Controls;

namespace BPMN_RPA_Studio
{
    public enum Category { FlowSequence, Variable, Gateway, ShapeOutput, ConnectorUsage, Loop };
    /// <summary>
    /// Ok is 0, Warning 1 and Error 2.
    /// </summary>
    public enum ShowIcon { Ok, Warning, Error };
}
