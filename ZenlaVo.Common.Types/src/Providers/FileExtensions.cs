/*
 * Lists file extensions in lowercase with their leading dot, and extracts a path's extension in
 * lowercase so it can be compared with them.
 */
using System.IO;

namespace ZenlaVo.Common.Types.Providers
{
  public sealed class FileExtensions
  {
    #region Constants

    public const string Kml = ".kml";
    public const string Kmz = ".kmz";
    public const string Shp = ".shp";
    public const string Ddm = ".ddm";
    public const string CroquisSchema = ".xsd";
    public const string Croquis = ".xml";
    #endregion

    #region Methods

    public static string GetExtension(string filePath)
    {
      // Lowering the whole path first means "MAP.KML" yields ".kml", which equals Kml.
      return Path.GetExtension(filePath.ToLower());
    }

    #endregion
  }
}
