/*
 * Tree node for a file under a vector layer. The file name is its Name, and it always reports
 * itself visible, enabled and fully opaque, ignoring writes to those members.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class VisualElementFile : VisualElement
  {
    private string fileName;

    public VisualVectorLayer VisualLayer { get; set; }

    public VisualElementFile(Visualization visualization, VisualVectorLayer layer, string fileName)
      : base(visualization)
    {
      VisualLayer = layer;
      this.fileName = fileName;
    }

    #region Miembros de VisualElement
    public override int ElementType { get { return VisualElement.NodeFile; } set { } }

    public override string Name
    {
      get { return fileName; }
      set { fileName = value; }
    }

    public override bool Visible
    {
      get { return true; }
      set { }
    }

    public override int Opacity
    {
      get { return 100; }
      set { }
    }

    public override double MinRange { get; set; }

    public override double MaxRange { get; set; }

    public override bool Enabled
    {
      get { return true; }
      set { }
    }

    public override VisualElement Clone()
    {
      // The clone shares the same VisualLayer, and its MinRange and MaxRange start at zero.
      return new VisualElementFile(this.Visualization, VisualLayer, fileName);
    }
    #endregion
  }
}
