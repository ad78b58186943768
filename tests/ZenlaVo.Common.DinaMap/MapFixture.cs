using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenlaVo.Common.DinaMap;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.DinaMap.LayerReaders;
using ZenlaVo.Common.DinaMap.Preferences;
using ZenlaVo.Common.DinaMap.ViewOperations;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.SpatialIndex.Quadtree;
using ZenlaVo.Common.SqlSpatial;
using ZenlaVo.Common.Types;
using ZenlaVo.Common.Types.Edit;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Types.Interfaces;
using ZenlaVo.Common.Types.Providers;
using ZenlaVo.Common.Vector.Sources.Temporal;
using ZenlaVo.Common.WindsorDependencyResolver;
using ZenlaVo.Common.Xml;

namespace Tests.DinaMap
{
    /// <summary>
    /// The map core registered in a Windsor container as the program's AppContainer does it, with
    /// a recording logger and application in place of the program's forms.
    /// </summary>
    public sealed class MapFixture : IDisposable
    {
        public const int Srid = 25830;

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "dinamap-" + Guid.NewGuid().ToString("N"));
        public readonly WindsorDependencyResolver Container = new WindsorDependencyResolver();
        public readonly RecordingLogger Logger = new RecordingLogger();

        public MapFixture()
        {
            Directory.CreateDirectory(Dir);
            ExceptionHandler.Initialize(null, Logger);
            var c = Container;
            c.AddComponentInstance("IDependencyResolver", typeof(IDependencyResolver), c.GetType(), c);
            c.AddComponentInstance("IDependencyContainer", typeof(IDependencyContainer), c.GetType(), c);
            // The preferences directory is ApplicationData combined with the application name: an
            // absolute name keeps it inside the test folder.
            c.AddComponentInstance(typeof(IApp), typeof(TestApp), new TestApp { Name = Dir });
            c.AddComponentInstance(typeof(ILogger), typeof(RecordingLogger), Logger);
            c.AddComponent(typeof(INotification), typeof(DefaultNotificationComponent), Lifestyle.Singleton);
            c.AddComponent(typeof(IXmlSerializationFactory), typeof(XmlSerializationFactory), Lifestyle.Singleton);
            c.AddComponent(typeof(ILayerReaderManager), typeof(LayerReaderManager), Lifestyle.Singleton);
            c.AddComponent(typeof(Document), Lifestyle.Singleton);
            c.AddComponent(typeof(IFramework), typeof(Framework), Lifestyle.Singleton);
            c.AddComponent(typeof(IUndoRedoManager), typeof(UndoRedoManager), Lifestyle.Singleton);
            c.AddComponent(typeof(IPreferencesManager), typeof(PreferencesManager), Lifestyle.Singleton);
            c.AddComponent(typeof(ISpatialIndexFactory), typeof(QuadtreeFactory), Lifestyle.Singleton);
            c.AddComponent(typeof(IGeometryLibrary), typeof(SqlGeometryLibrary), Lifestyle.Singleton);
            c.AddComponent(typeof(IGeoTrfFactory), typeof(CachedGeoTrfFactory<GeoTrfFactory>), Lifestyle.Singleton);
            c.AddComponent(typeof(GeometryEdit), Lifestyle.Singleton);
            c.AddComponent(typeof(IGeometrySelector), typeof(GeometrySelector), Lifestyle.Singleton);
            // As the Windsor XML file of the program lists it: installed under its Name plus
            // "VectorProvider", a new instance for every layer.
            c.AddComponent("TemporalVectorProvider", typeof(IVectorProvider), typeof(TemporalProvider), Lifestyle.Transient);
            // The provider adds its settings component itself only in the first container of the
            // process.
            c.AddComponent("TemporalProviderSettings", typeof(IProviderSettings), typeof(TemporalProviderSettings), Lifestyle.Transient);
            // As the program's start must: the static resolver (provider settings are read through
            // it) and the preferences, loaded before the document reads them.
            IoC.Initialize(c);
            Resolve<IPreferencesManager>().LoadPreferences();
            Document = Resolve<Document>();
            Document.SRID = Srid;
        }

        public Document Document { get; private set; }

        public T Resolve<T>()
        {
            return Container.Resolve<T>();
        }

        /// <summary>
        /// A view of the document over an 800 x 600 viewer, kept in step with the extension as the
        /// program's layer viewer does.
        /// </summary>
        public Visualization CreateView(DoubleBox extension)
        {
            var view = Document.CreateVisualization();
            view.Trf = new ViewerTransformation(view, new IntBox(0, 0, 800, 600));
            Document.VisualizationExtensionChanged += (s, e) =>
            {
                if (e.Visualization == view)
                    view.Trf.VectorBox = e.Extension;
            };
            Document.SelectedVisualization = view;
            view.CurrentExtension = new BoxEntity(Srid, extension);
            return view;
        }

        /// <summary>
        /// A temporal polygon layer holding one square of side 10 at each given lower left corner.
        /// </summary>
        public VectorLayer CreateSquaresLayer(string name, params DoublePoint[] corners)
        {
            return CreateLayer(name, GeometryType.Polygon, corners.Select(Square).ToArray());
        }

        public static DoublePolygon Square(DoublePoint corner)
        {
            return new DoublePolygon(Srid, new DoubleBox(corner.X, corner.Y, corner.X + 10, corner.Y + 10));
        }

        /// <summary>
        /// A temporal layer, as the new layer command makes it, holding the given shapes, created
        /// through GeometryEdit and the layer's edit operations in one edit step.
        /// </summary>
        public VectorLayer CreateLayer(string name, GeometryType type, params IGeometryShape[] shapes)
        {
            var provider = Container.Resolve<IVectorProvider>("TemporalVectorProvider");
            var metadata = new LayerMetadata
            {
                InternalName = name,
                LayerName = name,
                EntityType = type,
                ReadOnly = false,
                CanOverlap = true,
                SRID = Srid
            };
            Assert(provider.CreateLayer(metadata));
            var layer = Document.CreateVectorLayer(provider, name, "", "", true);
            var geo = new GeometryEditOperations();
            var edit = Resolve<GeometryEdit>();
            foreach (var shape in shapes)
                edit.CreateGeometry(geo, layer, shape, null);
            using (Resolve<IUndoRedoManager>().NewEditStep(name))
                Assert(layer.PerformEditOperations(geo, Resolve<INotification>()));
            return layer;
        }

        private static void Assert(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException("fixture step failed");
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    public class TestApp : IApp
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
        public string Copyright { get; set; }
        public string Company { get; set; }
        public string BinPath { get; set; }
        public AppType AppType { get; set; }
        public Version Version { get; set; }
        public object Icon { get; set; }
        public AppUserRole UserRole { get; set; }
        public string Platform { get; set; }
    }

    public class RecordingLogger : ILogger
    {
        public readonly List<string> Messages = new List<string>();

        public string LogFolder { get; set; }
        public void Dispose() { }

        public void Log(string msg) { Messages.Add(msg); }
        public void Log(string format, params object[] args) { Messages.Add(string.Format(format, args)); }
        public void Log(LoggerLevel level, string msg) { Messages.Add(msg); }
        public void Log(LoggerLevel level, string format, params object[] args) { Messages.Add(string.Format(format, args)); }
        public void Log(string msg, Exception exc) { Messages.Add(msg + exc.Message); }
        public void Log(Exception exc) { Messages.Add(exc.ToString()); }
    }
}
