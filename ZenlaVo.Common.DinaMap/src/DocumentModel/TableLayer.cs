/*
 * Ties a table from a vector provider to the document. The metadata's layer name becomes the Name,
 * and also both the internal name and the table name in the settings object that GetSettings
 * returns.
 */
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Providers;

namespace ZenlaVo.Common.DinaMap.DocumentModel
{
  public class TableLayer
  {
    private readonly TableLayerSettings settings;

    public TableLayer(Document document, IVectorProvider provider, LayerMetadata metadata)
    {
      Document = document;
      Provider = provider;
      Name = metadata.LayerName;
      Metadata = metadata;
      settings = new TableLayerSettings
                   {
                     InternalName = metadata.LayerName,
                     TableName = metadata.LayerName
                   };
    }

    public TableLayerSettings GetSettings()
    {
      return settings;
    }

    public Document Document { get; private set; }

    public IVectorProvider Provider { get; private set; }

    public string Name { get; private set; }

    public LayerMetadata Metadata { get; private set; }

    public override string ToString()
    {
      // For table "parcels" from provider "P", this gives "parcels  (P)".
      return Name + "  (" + Provider.Name + ")";
    }
  }
}
