// Stand-in for the Syncfusion WPF diagram (SfDiagram and its view models), which no package
// registry serves. It keeps the values that the designer sets and raises the events that it
// listens to; it draws nothing.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.UI.Xaml.Diagram.Layout;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Diagram")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.PropertyGrid")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls.Input")]

namespace Syncfusion.UI.Xaml.Diagram
{
    public enum ConnectorType { BpmnFlow }
    public enum BpmnFlowType { SequenceFlow }
    public enum BpmnShapeType { Activity, Event, Gateway }
    public enum EventType { Start, End }
    public enum GatewayType { Exclusive, Parallel }
    public enum ExpandMode { All }
    public enum ItemSource { Programmatic, ClipBoard }

    public interface INode { }
    public interface IPort { }
    public interface IConnectorSegment { }

    public interface IAnnotation
    {
        object Content { get; set; }
        Brush Foreground { get; set; }
    }

    public interface IGraphInfo
    {
        event EventHandler<DiagramEventArgs> ItemSelectedEvent;
        event EventHandler<ItemAddedEventArgs> ItemAdded;
        event EventHandler<ChangeEventArgs<object, NodeChangedEventArgs>> NodeChangedEvent;
        object GetObject(object id);
    }

    public class DiagramEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    public class ChangeEventArgs<T, TArgs> : DiagramEventArgs { }

    public class NodeChangedEventArgs : EventArgs { }

    public class ItemAddedEventArgs : EventArgs
    {
        public object Item { get; set; }
        public object Info { get; set; }
        public ItemSource ItemSource { get; set; }
    }

    public class PasteCommandInfo
    {
        public object SourceId { get; set; }
    }

    public class OrthogonalSegment : IConnectorSegment { }

    public class AnnotationEditorViewModel : IAnnotation
    {
        public object Content { get; set; }
        public Brush Foreground { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public TextAlignment TextHorizontalAlignment { get; set; }
    }

    public class AnnotationCollection : ObservableCollection<IAnnotation> { }
    public class NodeCollection : ObservableCollection<NodeViewModel> { }
    public class ConnectorCollection : ObservableCollection<ConnectorViewModel> { }

    public abstract class DiagramItem : INotifyPropertyChanged
    {
        private object id, annotations;
        private bool isSelected;
        public event PropertyChangedEventHandler PropertyChanged;
        public object ID { get => id; set => Set(ref id, value); }
        public bool IsSelected { get => isSelected; set => Set(ref isSelected, value); }
        public object Annotations { get => annotations; set => Set(ref annotations, value); }

        protected void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class NodeViewModel : DiagramItem, INode
    {
        private string name;
        private double offsetX, offsetY, rotateAngle, unitWidth, unitHeight;
        private int zIndex;
        private Style shapeStyle;
        public string Name { get => name; set => Set(ref name, value); }
        public double OffsetX { get => offsetX; set => Set(ref offsetX, value); }
        public double OffsetY { get => offsetY; set => Set(ref offsetY, value); }
        public double RotateAngle { get => rotateAngle; set => Set(ref rotateAngle, value); }
        public double UnitWidth { get => unitWidth; set => Set(ref unitWidth, value); }
        public double UnitHeight { get => unitHeight; set => Set(ref unitHeight, value); }
        public int ZIndex { get => zIndex; set => Set(ref zIndex, value); }
        public Point Pivot { get; set; } = new Point(0.5, 0.5);
        public Style ShapeStyle { get => shapeStyle; set => Set(ref shapeStyle, value); }
    }

    public class BpmnNodeViewModel : NodeViewModel
    {
        public BpmnShapeType Type { get; set; }
        public EventType EventType { get; set; }
        public GatewayType GatewayType { get; set; }
    }

    public class ConnectorViewModel : DiagramItem
    {
        private object sourceNode, targetNode;
        public object SourceNode { get => sourceNode; set => Set(ref sourceNode, value); }
        public object TargetNode { get => targetNode; set => Set(ref targetNode, value); }
        public object SourceNodeID { get; set; }
        public object TargetNodeID { get; set; }
        public Point SourcePoint { get; set; }
        public Point TargetPoint { get; set; }
        public IPort SourcePort { get; set; }
        public IPort TargetPort { get; set; }
        public object Segments { get; set; }
        public Style ConnectorGeometryStyle { get; set; }
        public Style TargetDecoratorStyle { get; set; }
        public object TargetDecorator { get; set; }
        public Style SegmentDecoratorStyle { get; set; }
    }

    public class BpmnFlowViewModel : ConnectorViewModel
    {
        public BpmnFlowType FlowType { get; set; }
    }

    public class ScrollSettings
    {
        public Rect EditableArea { get; set; } = new Rect(0, 0, 1000, 800);
    }

    public class SfDiagram : Control
    {
        private readonly GraphInfo info;
        private object nodes, connectors;

        public SfDiagram()
        {
            info = new GraphInfo(this);
        }

        public object Info => info;
        public object Nodes { get => nodes; set => info.Watch(nodes = value); }
        public object Connectors { get => connectors; set => info.Watch(connectors = value); }
        public ConnectorType DefaultConnectorType { get; set; }
        public LayoutManager LayoutManager { get; set; }
        public ScrollSettings ScrollSettings { get; set; } = new ScrollSettings();

        private class GraphInfo : IGraphInfo
        {
            private readonly SfDiagram diagram;
            public GraphInfo(SfDiagram owner) => diagram = owner;

            public event EventHandler<DiagramEventArgs> ItemSelectedEvent;
            public event EventHandler<ItemAddedEventArgs> ItemAdded;
            public event EventHandler<ChangeEventArgs<object, NodeChangedEventArgs>> NodeChangedEvent;

            public object GetObject(object id)
            {
                foreach (var list in new[] { diagram.Nodes, diagram.Connectors })
                    foreach (DiagramItem item in (IEnumerable)list ?? Array.Empty<DiagramItem>())
                        if (Equals(item.ID, id))
                            return item;
                return null;
            }

            public void Watch(object collection)
            {
                if (collection is INotifyCollectionChanged observable)
                    observable.CollectionChanged += Collection_Changed;
            }

            private void Collection_Changed(object sender, NotifyCollectionChangedEventArgs e)
            {
                foreach (DiagramItem item in (IEnumerable)e.NewItems ?? Array.Empty<DiagramItem>())
                {
                    item.PropertyChanged += Item_PropertyChanged;
                    // ItemSource and Info are never set in this stub, so every added item reports
                    // ItemSource.Programmatic and a null Info, whereas Syncfusion reports how the
                    // item arrived, such as ClipBoard for a paste.
                    ItemAdded?.Invoke(this, new ItemAddedEventArgs { Item = item });
                }
            }

            private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(DiagramItem.IsSelected) && ((DiagramItem)sender).IsSelected)
                    ItemSelectedEvent?.Invoke(this, new DiagramEventArgs { Item = sender });
                else if (sender is INode)
                    NodeChangedEvent?.Invoke(this, new ChangeEventArgs<object, NodeChangedEventArgs> { Item = sender });
            }
        }
    }
}

namespace Syncfusion.UI.Xaml.Diagram.Layout
{
    public enum FlowchartOrientation { TopToBottom }
    public enum BranchDirection { RightInFlow, SameAsFlow }
    public enum RefreshFrequency { PreserveDuplicates }

    public class FlowchartLayout
    {
        public FlowchartOrientation Orientation { get; set; }
        public BranchDirection YesBranchDirection { get; set; }
        public BranchDirection NoBranchDirection { get; set; }
        public double HorizontalSpacing { get; set; }
        public double VerticalSpacing { get; set; }
    }

    public class LayoutManager
    {
        public object Layout { get; set; }
        public RefreshFrequency RefreshFrequency { get; set; }
    }
}

namespace Syncfusion.UI.Xaml.Diagram.Stencil
{
    public class Stencil : Control
    {
        public ExpandMode ExpandMode { get; set; }
    }
}
