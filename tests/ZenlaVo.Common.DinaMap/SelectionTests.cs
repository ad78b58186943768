/*
 * Tests the geometry selector on layers of 10 x 10 squares built by MapFixture, with the layer
 * made the document's selected vector layer before any Select call. Box selections pick the
 * squares the polygon covers, and point selections pick the square under the point. Remove takes
 * only already selected hits out, and Invert on a multi-geometry toggles the clicked part. Results
 * are checked through each selected shape's lower left X.
 */
using System.Linq;
using ZenlaVo.Common.DinaMap.DocumentModel;
using ZenlaVo.Common.DinaMap.Interfaces;
using ZenlaVo.Common.Types.Geometry;
using Xunit;

namespace Tests.DinaMap
{
    public class SelectionTests
    {
        [Fact]
        public void BoxAndPointSelectTheLayersFeatures()
        {
            using (var map = new MapFixture())
            {
                // The squares span x 0..10, 20..30 and 40..50, all at y 0..10.
                var layer = map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0), new DoublePoint(20, 0), new DoublePoint(40, 0));
                var view = map.CreateView(new DoubleBox(-10, -10, 90, 50));
                map.Document.SelectedVectorLayer = layer;
                var selector = map.Resolve<IGeometrySelector>();

                Assert.Equal(3, layer.GetAllGeometries(MapFixture.Srid).Count);
                // The box x 15..55 takes in the squares at 20 and 40 but not the one at 0..10.
                selector.Select(view, SelectionOperation.Replace, new DoublePolygon(MapFixture.Srid, new DoubleBox(15, -5, 55, 15)), false);
                Assert.Equal(new[] { 20.0, 40.0 }, layer.Selection.GetEntities().Select(e => e.Shape.Box.XMin).OrderBy(x => x));

                // Replace with the point (5, 5) drops both earlier picks and keeps only the square
                // at 0.
                selector.Select(view, SelectionOperation.Replace, new DoublePoint(MapFixture.Srid, 5, 5));
                Assert.Equal(0.0, layer.Selection.GetEntities().Single().Shape.Box.XMin);
            }
        }

        [Fact]
        public void RemoveTakesOnlySelectedHitsOutAndAMissKeepsTheSelection()
        {
            using (var map = new MapFixture())
            {
                var layer = map.CreateSquaresLayer("Parcelas", new DoublePoint(0, 0), new DoublePoint(20, 0), new DoublePoint(40, 0));
                var view = map.CreateView(new DoubleBox(-10, -10, 90, 50));
                map.Document.SelectedVectorLayer = layer;
                var selector = map.Resolve<IGeometrySelector>();

                // New with the box x -5..35 selects the squares at 0 and 20.
                selector.Select(view, SelectionOperation.New, new DoublePolygon(MapFixture.Srid, new DoubleBox(-5, -5, 35, 15)), false);
                // The box hits the squares at 20 and 40; only 20 was selected, so it leaves and 40
                // is not added, keeping the square at 0.
                selector.Select(view, SelectionOperation.Remove, new DoublePolygon(MapFixture.Srid, new DoubleBox(15, -5, 55, 15)), false);
                Assert.Equal(0.0, layer.Selection.GetEntities().Single().Shape.Box.XMin);

                // (70, 30) lies outside every square, so this Remove changes nothing and one
                // entity stays selected.
                selector.Select(view, SelectionOperation.Remove, new DoublePoint(MapFixture.Srid, 70, 30));
                Assert.Equal(1, layer.Selection.Count);
            }
        }

        [Fact]
        public void InvertInAMultiGeometryTogglesTheClickedPart()
        {
            using (var map = new MapFixture())
            {
                // One feature with two parts, at x 0..10 (part 0) and x 20..30 (part 1); the click
                // point (25, 5) is inside part 1.
                var parts = new DoubleMultiPolygon(MapFixture.Srid, new[] { MapFixture.Square(new DoublePoint(0, 0)), MapFixture.Square(new DoublePoint(20, 0)) });
                var layer = map.CreateLayer("Fincas", GeometryType.MultiPolygon, parts);
                var view = map.CreateView(new DoubleBox(-10, -10, 90, 50));
                map.Document.SelectedVectorLayer = layer;
                var selector = map.Resolve<IGeometrySelector>();

                selector.SelectInMulti(view, SelectionOperation.Invert, new DoublePoint(MapFixture.Srid, 25, 5));
                Assert.Equal(1, layer.SelectionSubGeometries.List.Single().NumShape);
                // A second Invert on the same part deselects it, leaving no selected
                // sub-geometries.
                selector.SelectInMulti(view, SelectionOperation.Invert, new DoublePoint(MapFixture.Srid, 25, 5));
                Assert.Equal(0, layer.SelectionSubGeometries.Count());
            }
        }
    }
}
