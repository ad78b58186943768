/*
 * Wraps a raster provider as a document layer. The constructor puts the name, alias and priority
 * into one settings object, and the name properties read and write through that object.
 * GetExtension caches the provider's bounding box for the last SRID requested, until ClearCache
 * drops it.
 */
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class RasterLayer: ILayer
  {
    public static string MSG_RasterLayer = "Capa Raster";
    /// <summary>
    /// This counter is shared by every RasterLayer and never reset here, so unnamed layers are
    /// numbered in creation order: the first gets MSG_RasterLayer plus " 1", the next " 2".
    /// </summary>
    private static int counter;

    public RasterLayer(Document document, IRasterProvider provider, string name, string alias, int priorityLevel)
    {
      Document = document;
      Provider = provider;
      if (string.IsNullOrEmpty(name))
        name = MSG_RasterLayer + " " + (++counter);

      settings = new RasterLayerSettings {
        LayerName = name,
        DisplayName = alias,
        PriorityLevel = priorityLevel,
      };
    }

    static RasterLayer()
    {
      Helpers.TranslateMessages<RasterLayer>();
    }

    /// <summary>
    /// Documento asociado a la capa.
    /// </summary>
    public Document Document { get; private set; }

    /// <summary>
    /// Proveedor de datos de la capa.
    /// </summary>
    public IRasterProvider Provider { get; private set; }

    private readonly RasterLayerSettings settings;

    public string LayerName { get { return settings.LayerName; } }

    public string DisplayName { get { return settings.DisplayName; } set { settings.DisplayName = value; } }

    public int PriorityLevel { get { return settings.PriorityLevel; } set { settings.PriorityLevel = value; } }

    /// <summary>
    /// Obtiene un objeto con los ajustes de la capa para guardarlos en el archivo de proyecto (DMP).
    /// </summary>
    public RasterLayerSettings GetSettings() {
      // Returns the live object, so any change made to it shows up in DisplayName and
      // PriorityLevel.
      return settings;
    }

    private BoxEntity extension;

    public DoubleBox GetExtension(int srid)
    {
      // Only one SRID is cached at a time, so asking for another SRID replaces the cache.
      if (extension != null && extension.SRID == srid)
        return new DoubleBox(extension);

      DoubleBox box = Provider.GetExtension(LayerName, srid);
      // A null box from the provider empties the cache, so the next call asks the provider again.
      extension = box != null ? new BoxEntity(srid, box) : null;
      return box;
    }

    public void ClearCache()
    {
      extension = null;
    }

    public override string ToString()
    {
      // With no DisplayName, layer "roads" from provider "P" shows as "roads  (P)". With
      // DisplayName "Roads" it shows "Roads  (roads:P)".
      return string.IsNullOrEmpty(DisplayName) ?
        this.LayerName + "  (" + this.Provider.Name + ")" :
        this.DisplayName + "  (" + this.LayerName + ":" + this.Provider.Name + ")";
    }
  }
}
