/*
 * Abstract base for the nodes of a visualization tree. The Node constants give each kind of node
 * an integer type, and subclasses supply the display members. Parent links let a node find its
 * root and its position, and remove itself.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public abstract class VisualElement
  {
    public const int NodeDocument = 1;
    public const int NodeVisualization = 10;
    public const int NodeVectorLayers = 11;
    public const int NodeRasterLayers = 12;
    public const int NodeGroup = 13;
    public const int NodeVectorLayer = 14;
    public const int NodeFile = 15;
    public const int NodeRasterLayer = 16;
    public const int NodeTables = 20;
    public const int NodeTable = 21;
    public const int NodeDataSources = 30;
    public const int NodeDataSource = 31;

    public abstract int ElementType { get; set; }

    public abstract string Name { get; set; }

    public abstract bool Visible { get; set; }

    public abstract int Opacity { get; set; }

    public abstract double MinRange { get; set; }

    public abstract double MaxRange { get; set; }

    public abstract bool Enabled { get; set; }

    public abstract VisualElement Clone();

    protected VisualElement(Visualization visualization)
    {
      Visualization = visualization;
    }

    public Visualization Visualization { get; protected set; }

    public VisualGroup Parent { get; set; }

    public VisualElement RootGroup
    {
      get
      {
        VisualElement root = this;
        // Climbs Parent links until one is null, so a node with no parent is its own root.
        for (; root.Parent != null; root = root.Parent)
        { }
        return root;
      }
    }

    public int Index
    {
      get
      {
        // -1 means the node is not attached to a group.
        return Parent != null ? Parent.IndexOf(this) : -1;
      }
    }

    public object Tag { get; set; }

    public void Remove(bool unloadLayer)
    {
      // A detached node ignores the call.
      if (Parent != null)
      {
        Parent.Remove(this, unloadLayer);
      }
    }
  }
}
