/*
 * Extends IBaseFramework with ten more services: command manager, preferences manager, undo and
 * redo, GeoTrfFactory, geometry library, notification, status message, crypto, data source manager
 * and XML signing. Every member is a getter, so a caller holding only this interface cannot
 * replace any of them.
 */
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap.Interfaces
{
    public interface IFramework : IBaseFramework
    {
        #region "Properties"
        ICommandManager CommandManager { get; }
        IPreferencesManager PreferencesManager { get; }
        IUndoRedoManager UndoRedoManager { get; }
        IGeoTrfFactory GeoTrfFactory { get; }
        IGeometryLibrary GeometryLibrary { get; }
        INotification Notification { get; }
        IStatusMessage StatusMessage { get; }
        ICryptoService CryptoService { get; }
        IDataSourceManager DataSourceManager { get; }
        IXmlSigning XmlSigning { get; }
        #endregion "Properties"

    }
}
