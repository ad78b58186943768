/*
 * Edits features of a named layer: create, update the geometry or the attributes, delete, and
 * check for changes. Save writes in place and SaveAs writes to a given file name.
 */
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IEditableVectorProvider
    {
        IGeometryEntity CreateGeometry(string layerName, IGeometryEntity entity);
        bool UpdateGeometry(string layerName, IGeometryEntity entity);
        void UpdateAttributes(string layerName, IGeometryEntity entity);
        bool DeleteGeometry(string layerName, IGeometryEntity entity);
        bool LayerModified(string layerName);
        bool Save(string layerName);
        void SaveAs(string layerName, string fileName);
    }
}
