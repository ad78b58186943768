/*
 * Builds the application's dependency container on WindsorDependencyResolver. Either constructor
 * prepares the base, optionally with an XML configuration file, and then calls
 * InitializeComponents to register each service interface with its implementation and a lifestyle.
 * The document, command manager, data source manager and main form are registered as Singleton,
 * while many dialog forms and all printing helpers are Transient. Classes whose constructors take
 * other registered services, such as AppCommandManager, get those services from these
 * registrations when the container builds them.
 */
#region

using Castle.Windsor.Configuration;
using Castle.Windsor.Configuration.Interpreters;
using ZenlaVo.Common.AsyncHelper;
using ZenlaVo.Common.DinaMap.Commands;
using ZenlaVo.Common.DinaMap.CommandSupport;
using ZenlaVo.Common.DinaMap.Data;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.Interfaces.DocumentModel;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.Printing;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.DinaMap.WinForms;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Document;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Edit;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Guide;
using ZenlaVo.Common.DinaMap.WinForms.Commands.View;
using ZenlaVo.Common.DinaMap.WinForms.Commands.DataSources;
using ZenlaVo.Common.DinaMap.WinForms.Components;
using ZenlaVo.Common.DinaMap.WinForms.Components.DataSourceEditor;
using ZenlaVo.Common.DinaMap.WinForms.GPS;
using ZenlaVo.Common.DinaMap.WinForms.GPS.Gps;
using ZenlaVo.Common.DinaMap.WinForms.ThematicLegend;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Vector.OpenGis;
using ZenlaVo.Common.Vector.Sources;
using ZenlaVo.Common.Vector.StdVectorService;
using ZenlaVo.Common.WinControls;
using ZenlaVo.Common.Xml;
using ZenlaVo.Common.DinaMap.WinForms.Commands.Printing;
using ZenlaVo.Common.ReportSharpShooter;
using ZenlaVo.Common.SpatialIndex.Quadtree;
using ZenlaVo.Common.SqlSpatial;
using ZenlaVo.Common.GeoDataServices;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Cryptography;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Interfaces.Viewers;
using ZenlaVo.Common.Types.Net;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Types.Viewer;

#endregion

namespace ZenlaVo.Common.DinaMap.WinApp
{
    public class AppContainer : ZenlaVo.Common.WindsorDependencyResolver.WindsorDependencyResolver
    {
        public AppContainer()
        {
            // The parameterless constructor keeps the base's default setup and registers the same
            // components as the file-based constructor.
            InitializeComponents();
        }

        /// <summary>
        /// A Castle XmlInterpreter over the given file goes to the base constructor, which runs
        /// before the registrations in InitializeComponents are added.
        /// </summary>
        public AppContainer(string configFile) : base(new XmlInterpreter(configFile))
        {
            InitializeComponents();
        }

        private void InitializeComponents()
        {
            // Registers this container object under both resolver interfaces, so a component whose
            // constructor asks for IDependencyResolver or IDependencyContainer receives this same
            // instance.
            AddComponentInstance("IDependencyResolver", typeof(IDependencyResolver), GetType(), this);
            AddComponentInstance("IDependencyContainer", typeof(IDependencyContainer), GetType(), this);

            AddComponent(typeof(IApp), typeof(WinFormApp), Lifestyle.Singleton);

            // The docked log form serves as the ILogger; as a Singleton, every component that
            // takes a logger gets the same form.
            AddComponent(typeof(ILogger), typeof(FormDockedLog), Lifestyle.Singleton);
            // Transient, so each resolution of IExceptionHandler creates a new
            // FormExceptionHandler.
            AddComponent(typeof(IExceptionHandler), typeof(FormExceptionHandler), Lifestyle.Transient);
            AddComponent(typeof(INotification), typeof(NotificationComponent), Lifestyle.Singleton);
            AddComponent(typeof(IStatusMessage), typeof(StatusMessageComponent), Lifestyle.Singleton);
            AddComponent(typeof(IXmlSerializationFactory), typeof(XmlSerializationFactory), Lifestyle.Singleton);
            // Open generic registrations: IAsyncCaller<A,B> resolves to AsyncCaller<A,B>, and the
            // next line does the same for three type arguments. Both are Transient, so each
            // consumer gets its own caller.
            AddComponent(typeof(IAsyncCaller<,>), typeof(AsyncCaller<,>), Lifestyle.Transient);
            AddComponent(typeof(IAsyncCaller<,,>), typeof(AsyncCaller<,,>), Lifestyle.Transient);
            AddComponent(typeof(ILayerReaderManager), typeof(LayerReaderManager), Lifestyle.Singleton);
            AddComponent(typeof(IXmlSigning), typeof(DefaultXmlSigning), Lifestyle.Singleton);
            AddComponent(typeof(IAbout), typeof(FormAbout), Lifestyle.Singleton);
            AddComponent(typeof(ISelectVectorProvider), typeof(SelectVectorProvider), Lifestyle.Singleton);
            AddComponent(typeof(ISelectRasterProvider), typeof(SelectRasterProvider), Lifestyle.Singleton);
            AddComponent(typeof(ISelectProviderLayers), typeof(SelectProviderLayers), Lifestyle.Singleton);
            // Selection dialogs such as this one are Transient, so each request gets a new form,
            // while FormAbout and the provider selectors above are shared.
            AddComponent(typeof(ISelectSRID), typeof(FormSelectSRID), Lifestyle.Transient);
            AddComponent(typeof(IProjectPreferencesEditor), typeof(FormDockedShowProjectProperties), Lifestyle.Transient);
            AddComponent(typeof(ILayerIO), typeof(LayerIOComponent), Lifestyle.Singleton);
            AddComponent(typeof(ILayerMetadataIO), typeof(LayerMetadataIOComponent), Lifestyle.Singleton);
            AddComponent(typeof(IExportEntities), typeof(ExportEntities), Lifestyle.Singleton);
            AddComponent(typeof(IDatabaseUserAuthentication), typeof(FormAuthenticateUser), Lifestyle.Transient);
            AddComponent(typeof(IAssignSRIDService), typeof(AssignSRIDService), Lifestyle.Singleton);
            AddComponent(typeof(ISelectDate), typeof(SelectDateComponent), Lifestyle.Singleton);
            AddComponent(typeof(ISelectItem), typeof(FormSelectString), Lifestyle.Transient);
            AddComponent(typeof(ISelectFileService), typeof(SelectFileService), Lifestyle.Transient);

            // The metadata, croquis and data source editors are all Transient, so each resolution
            // yields a new editor form.
            AddComponent(typeof(ILayerMetadataEditor), typeof(FormLayerMetadataEditor), Lifestyle.Transient);
            AddComponent(typeof(ICroquisLayerMetadataEditor), typeof(FormCreateCroquis), Lifestyle.Transient);
            AddComponent(typeof(IDataSourceEditor), typeof(FormDataSourceEditor), Lifestyle.Transient);
            AddComponent(typeof(IDataSourceTableEditor), typeof(FormDataSourceTableEditor), Lifestyle.Transient);
            AddComponent(typeof(IDataSourceViewEditor), typeof(FormDataSourceViewEditor), Lifestyle.Transient);

            // Cryptography, proxy, HTTP request and date-time services are each registered as one
            // shared instance.
            AddComponent(typeof(ICryptoService), typeof(CommonCryptoService), Lifestyle.Singleton);
            AddComponent(typeof(IProxyFactory), typeof(StdWebProxyFactory), Lifestyle.Singleton);
            AddComponent(typeof(IHttpWebRequestFactory), typeof(StdHttpWebRequestFactory), Lifestyle.Singleton);
            AddComponent(typeof(IDateTimeService), typeof(DefaultDateTimeService), Lifestyle.Singleton);
            // The WKB reader is shared, while the PostGisWriter on the next line is Transient and
            // is created new for each resolution.
            AddComponent(typeof(IWkbReader), typeof(PostGisReader), Lifestyle.Singleton);
            AddComponent(typeof(IWkbWriter), typeof(PostGisWriter), Lifestyle.Transient);
            // Document is registered by its own concrete type. As a Singleton it is the one
            // instance given to AppCommandManager and to any other component that takes a
            // Document.
            AddComponent(typeof(Document), Lifestyle.Singleton);
            AddComponent(typeof(IFramework), typeof(Framework), Lifestyle.Singleton);
            AddComponent(typeof(IDataSourceManager), typeof(DataSourceManager), Lifestyle.Singleton);
            // ICommandManager resolves to AppCommandManager. Its constructor takes Document,
            // IDataSourceManager and IStatusMessage, which are all registered here as Singletons,
            // so the command manager shares them with the rest of the app.
            AddComponent(typeof(ICommandManager), typeof(AppCommandManager), Lifestyle.Singleton);
            AddComponent(typeof(IUndoRedoManager), typeof(UndoRedoManager), Lifestyle.Singleton);
            AddComponent(typeof(IViewerCollection), typeof(ViewerCollection), Lifestyle.Singleton);

            // The docked property and thematic forms are Singletons, so every consumer works with
            // the same open form.
            AddComponent(typeof(IVisualElementEditor), typeof(FormDockedShowProperties), Lifestyle.Singleton);
            AddComponent(typeof(IVisualThematic), typeof(FormDockedShowThematic), Lifestyle.Singleton);
            AddComponent(typeof(IGuideLayerManager), typeof(GuideLayerManager), Lifestyle.Singleton);
            AddComponent(typeof(IPreferencesManager), typeof(PreferencesManager), Lifestyle.Singleton);
            AddComponent(typeof(ISpatialIndexFactory), typeof(QuadtreeFactory), Lifestyle.Singleton);
            AddComponent(typeof(IGeometryLibrary), typeof(SqlGeometryLibrary), Lifestyle.Singleton);
            // The transformation factory is the closed generic CachedGeoTrfFactory<GeoTrfFactory>,
            // held as one shared instance.
            AddComponent(typeof(IGeoTrfFactory), typeof(CachedGeoTrfFactory<GeoTrfFactory>), Lifestyle.Singleton);
            AddComponent(typeof(IVectorService), typeof(StdVectorService), Lifestyle.Singleton);
            // GeometryEdit is registered by concrete class, so consumers must ask for GeometryEdit
            // itself rather than an interface.
            AddComponent(typeof(GeometryEdit), Lifestyle.Singleton);
            AddComponent(typeof(IGeometrySelector), typeof(GeometrySelector), Lifestyle.Singleton);
            AddComponent(typeof(IDisplaySelectionInfo), typeof(DisplaySelectionInfoComponent), Lifestyle.Singleton);
            // IFormMain maps to a single FormMain. AppCommandManager reaches the main form through
            // the static FormMain.Instance, not through this registration.
            AddComponent(typeof(IFormMain), typeof(FormMain), Lifestyle.Singleton);
            AddComponent(typeof(ISplash), typeof(FormSplash), Lifestyle.Singleton);
            // Commands are registered by concrete class as Singletons, so each command type exists
            // once per container.
            AddComponent(typeof(CommandSaveViewConfig), Lifestyle.Singleton);
            AddComponent(typeof(CommandNewVectorLayer), Lifestyle.Singleton);
            AddComponent(typeof(CommandNewCroquisVectorLayer), Lifestyle.Singleton);
            AddComponent(typeof(CommandOpenVectorLayer), Lifestyle.Singleton);
            AddComponent(typeof(CommandOpenVectorFile), Lifestyle.Singleton);
            AddComponent(typeof(CommandOpenRasterLayer), Lifestyle.Singleton);
            AddComponent(typeof(CommandShowProperties), Lifestyle.Singleton);
            AddComponent(typeof(CommandShowThematicLegend), Lifestyle.Singleton);
            // The print document, map painter and print document factory are Transient, so each
            // resolution creates new instances.
            AddComponent(typeof(IPrintDocument), typeof(PrintDocument), Lifestyle.Transient);
            AddComponent(typeof(IMapPainter), typeof(MapPainter), Lifestyle.Transient);
            AddComponent(typeof(IPrintDocumentFactory), typeof(PrintDocumentFactory), Lifestyle.Transient);
            // IPointProvider is registered twice, with GPSPointProvider here and FormEnterPoint on
            // the next line, and both are Singleton.
            AddComponent(typeof(IPointProvider), typeof(GPSPointProvider), Lifestyle.Singleton);
            AddComponent(typeof(IPointProvider), typeof(FormEnterPoint), Lifestyle.Singleton);
            AddComponent(typeof(IPointProvidersService), typeof(PointProvidersService), Lifestyle.Singleton);
            // The GPS manager and the docked GPS viewer form are shared instances.
            AddComponent(typeof(IGPSManager), typeof(GPSManager), Lifestyle.Singleton);
            AddComponent(typeof(IGPSViewer), typeof(FormDockedGPS), Lifestyle.Singleton);
        }
    }
}
