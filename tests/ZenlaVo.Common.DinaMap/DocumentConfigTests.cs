/*
 * Tests Document persistence and layer bookkeeping on MapFixture instances. The first test saves a
 * project and, separately, an XML ambient file with the view's settings. A fresh fixture then
 * loads both, and the test checks names, opacity, selections, extent and the modified flag. Both
 * files live directly in the temp folder and outlast the first fixture, so the finally block
 * deletes them. Other tests cover read-only loading and the DocumentLoaded events and
 * LoadingSettings flag of AsyncLoadSettings. The last removes a raster layer from a view and
 * checks the document drops it too.
 */
using System.IO;
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel.Settings;
using ZenlaVo.Common.Geography;
using ZenlaVo.Common.Image.StdRemoteWmsSource;
using ZenlaVo.Common.Net;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.Xml;
using Xunit;

namespace Tests.DinaMap
{
    public class DocumentConfigTests
    {
        [Fact]
        public void SavedDocumentAndViewConfigurationLoadBack()
        {
            string project, ambient;
            using (var map = new MapFixture())
            {
                var layer = map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0));
                var view = map.CreateView(new DoubleBox(0, 0, 800, 600));
                view.Name = "Norte";
                view.VectorLayers[0].Opacity = 40;
                map.Document.SelectedVectorLayer = layer;
                // The first fixture deletes its Dir on dispose, so the files go straight into the
                // temp path, named after that folder to stay unique.
                project = Path.Combine(Path.GetTempPath(), Path.GetFileName(map.Dir) + ".dmprj");
                ambient = Path.ChangeExtension(project, "ambient");
                map.Document.SaveDocument(project);
                var ambientSettings = new DocumentAmbientSettings { PathProject = project };
                // The view's settings are kept in the ambient file, not in the project.
                ambientSettings.Visualizations.Add(view.GetAmbientSettings());
                new XmlSerialization().SerializeToFile(ambientSettings, ambient);
                // Saving the project leaves the document unmodified.
                Assert.False(map.Document.Modified);
            }
            try
            {
                using (var map = new MapFixture())
                {
                    var ambientSettings = new XmlSerialization().DeserializeFromFile<DocumentAmbientSettings>(ambient);
                    map.Document.LoadDocument(project, ambientSettings);

                    // The recording logger collects every message, so text containing Exception
                    // would show a failure logged during the load.
                    Assert.DoesNotContain(map.Logger.Messages, m => m.Contains("Exception"));
                    Assert.Equal(project, map.Document.ProjectFileName);
                    Assert.Equal("Parcelas", map.Document.VectorLayers.Single().LayerName);
                    var view = map.Document.Visualizations.Single();
                    Assert.Equal("Norte", view.Name);
                    // The single view loaded back is also the selected one.
                    Assert.Same(view, map.Document.SelectedVisualization);
                    Assert.Equal(40, view.VectorLayers[0].Opacity);
                    Assert.Same(map.Document.VectorLayers[0], map.Document.SelectedVectorLayer);
                    // The extension comes back as the exact box saved, compared after the cast to
                    // DoubleBox.
                    Assert.Equal(new DoubleBox(0, 0, 800, 600), (DoubleBox)view.CurrentExtension);
                    Assert.False(map.Document.Modified);
                }
            }
            finally
            {
                File.Delete(project);
                File.Delete(ambient);
            }
        }

        [Fact]
        public void AProjectOpenedAsReadOnlyIsReadOnly()
        {
            using (var map = new MapFixture())
            {
                string project = Path.Combine(map.Dir, "solo.dmprj");
                map.Document.SaveDocument(project);

                // The third argument opens the project read-only; no ambient settings are given.
                map.Document.LoadDocument(project, null, true);

                Assert.True(map.Document.ReadOnly);
            }
        }

        [Fact]
        public void AnAsyncLoadEndsWithNoProvidersOrAnUnknownOne()
        {
            using (var map = new MapFixture())
            {
                int loaded = 0;
                map.Document.DocumentLoaded += (s, e) => loaded++;

                // With no providers, the load finishes within the call: the counter is already 1
                // and LoadingSettings false when it returns.
                map.Document.AsyncLoadSettings(null, new DocumentSettings { SRID = MapFixture.Srid });
                Assert.Equal(1, loaded);
                Assert.False(map.Document.LoadingSettings);

                var settings = new DocumentSettings { SRID = MapFixture.Srid };
                // A provider named Desconocido is registered nowhere in the fixture's container,
                // yet the load must still end and raise the event once more.
                settings.VectorProviders.Add(new VectorProviderSettings { ID = 1, Name = "Desconocido" });
                map.Document.AsyncLoadSettings(null, settings);
                Assert.Equal(2, loaded);
                Assert.False(map.Document.LoadingSettings);
            }
        }

        [Fact]
        public void AViewRemovesItsRasterLayerAndTheDocumentDropsIt()
        {
            using (var map = new MapFixture())
            {
                var provider = new WmsProvider(null, new StdHttpWebRequestFactory(null), new GeoTrfFactory(), map.Logger, map.Container);
                var raster = map.Document.CreateRasterLayer(provider, "Ortofoto", "");
                var view = map.CreateView(new DoubleBox(0, 0, 100, 100));
                // A view created after the raster layer already lists it.
                Assert.NotNull(view.SearchRasterLayer(raster));

                Assert.True(view.RemoveRasterLayer(raster));
                Assert.Null(view.SearchRasterLayer(raster));
                // Removing it from its only view also leaves the document with no raster layers.
                Assert.Empty(map.Document.RasterLayers);
            }
        }
    }
}
