/*
 * Collects the application's shared services behind one IFramework instance: commands,
 * preferences, undo/redo, dependency resolution and the container, logging, coordinate
 * transformations, geometry, notifications, status messages, XML serialization and signing,
 * cryptography, data sources, and the app object. Every member is a plain settable auto-property
 * with no construction logic. Each one therefore stays null until whoever builds the framework
 * assigns it, and nothing here checks that.
 */
using System.ComponentModel;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;

namespace ZenlaVo.Common.DinaMap
{	
	public class Framework : IFramework
    {
        #region Properties

        public ICommandManager CommandManager { get; set; }
        public IPreferencesManager PreferencesManager { get; set; }
		public IUndoRedoManager UndoRedoManager { get; set; }
        public IDependencyResolver Resolver { get; set; }
        public IDependencyContainer Container { get; set; }
        public ILogger Logger { get; set; }
        public IGeoTrfFactory GeoTrfFactory { get; set; }
        public IGeometryLibrary GeometryLibrary { get; set; }
        public INotification Notification { get; set; }
        public IStatusMessage StatusMessage { get; set; }
        public IXmlSerializationFactory XmlSerializationFactory { get; set; }
        public ICryptoService CryptoService { get; set; }
        public IDataSourceManager DataSourceManager { get; set; }
        public IXmlSigning XmlSigning { get; set; }

        public IApp App { get; set; }

		#endregion
    }
}
