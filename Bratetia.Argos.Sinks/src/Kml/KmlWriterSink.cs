/*
 * Writes a geometry as KML elements to an XmlWriter as the sink calls arrive. BeginGeometry opens
 * a Point, LineString or Polygon element, or a MultiGeometry element for any other type. Each
 * figure becomes a coordinates element whose text is buffered and written at EndFigure. Polygon
 * figures are also wrapped in an outerBoundaryIs or innerBoundaryIs element and a LinearRing
 * element. Because open and close elements are paired, the calls must arrive in sink order, and
 * only SRID 4326 is accepted. The sink never flushes or closes the writer.
 */
using System;
using System.Text;
using System.Xml;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Kml
{
    /// <summary>
    /// This sink provides a serialization of a SqlGeography or a SqlGeometry
    /// to KML.
    /// </summary>
    public class KmlWriterSink : IGeometrySink
    {
        #region Fields
        private XmlWriter writer;
        private OpenGisGeometryType currentType;
        /// <summary>
        /// Counts the figures since the last BeginGeometry; a value of 0 marks the outer ring of a
        /// polygon.
        /// </summary>
        private int currentRing;
        /// <summary>
        /// This buffer is created in BeginFigure, so AddLine and EndFigure require a figure to be
        /// open first.
        /// </summary>
        private StringBuilder coordinates;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new instance using the specified writer.
        /// </summary>
        /// <param name="writer">An XmlWriter</param>
        public KmlWriterSink(XmlWriter writer)
        {
            this.writer = writer;
        }

        #endregion

        #region IGeometrySink members

        /// <summary>
        /// See <see cref="IGeometrySink.AddLine"/>.
        /// </summary>
        public void AddLine(double x, double y, double? z, double? m)
        {
            // Points are separated by spaces and formatted with the invariant culture, so the
            // decimal separator is always a dot, and a missing z is written as 0; for example,
            // (2.5, 41, null) appends " 2.5,41,0".
            coordinates.AppendFormat(
                System.Globalization.CultureInfo.InvariantCulture,
                " {0},{1},{2}",
                x, y, z ?? 0);
        }

        /// <summary>
        /// See <see cref="IGeometrySink.BeginFigure"/>.
        /// </summary>
        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (currentType == OpenGisGeometryType.Polygon)
            {
                // The first figure of a polygon is its shell, and every later figure becomes a
                // hole.
                if (currentRing == 0)
                {
                    writer.WriteStartElement("outerBoundaryIs");
                }
                else
                {
                    writer.WriteStartElement("innerBoundaryIs");
                }
                writer.WriteStartElement("LinearRing");
            }
            writer.WriteStartElement("coordinates");
            coordinates = new StringBuilder();
            coordinates.AppendFormat(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0},{1},{2}",
                x, y, z ?? 0);
        }

        /// <summary>
        /// See <see cref="IGeometrySink.BeginGeometry"/>.
        /// </summary>
        public void BeginGeometry(OpenGisGeometryType type)
        {
            switch (type)
            {
                case OpenGisGeometryType.Point:
                    writer.WriteStartElement("Point");
                    break;
                case OpenGisGeometryType.LineString:
                    writer.WriteStartElement("LineString");
                    break;
                case OpenGisGeometryType.Polygon:
                    writer.WriteStartElement("Polygon");
                    break;
                // Multi types and collections map to MultiGeometry, and each child then opens its
                // own element inside it.
                default:
                    writer.WriteStartElement("MultiGeometry");
                    break;
            }
            // Each nested BeginGeometry overwrites this value, so the type of the innermost
            // geometry decides how its figures are wrapped.
            currentType = type;
            currentRing = 0;
        }

        /// <summary>
        /// See <see cref="IGeometrySink.EndFigure"/>.
        /// </summary>
        public void EndFigure()
        {
            writer.WriteValue(coordinates.ToString());
            writer.WriteEndElement();
            // Polygon figures must also close LinearRing and the boundary element, in addition to
            // coordinates.
            if (currentType == OpenGisGeometryType.Polygon)
            {
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            currentRing++;
        }

        /// <summary>
        /// See <see cref="IGeometrySink.EndGeometry"/>.
        /// </summary>
        public void EndGeometry()
        {
            // This closes the element opened by the matching BeginGeometry.
            writer.WriteEndElement();
        }

        /// <summary>
        /// See <see cref="IGeometrySink.SetSrid"/>.
        /// </summary>
        /// <exception cref="NotSupportedException">The specified SRID is not supported.</exception>
        public void SetSrid(int srid)
        {
            // KML coordinates are WGS 84 longitude and latitude, so any other SRID is rejected
            // before anything is written.
            if (srid != 4326)
            {
                throw new NotSupportedException("Srid not supported");
            }
        }
        #endregion
    }
}
