using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Collections
{
    /// <summary>
    /// This sink removes a geography piece based in the postion provided.
    /// Its only applicable to MultiPoint, MultiLineString and 
    /// MultiPolygon, respectively. For a better performance consider using
    /// the method STGeographyN of a SqlGeography.
    /// </summary>
    public class RemoveGeographySink : IGeographySink
    {
        private IGeographySink targetSink;
        /// <summary>
        /// Holds zero-based indexes of direct collection members; the list is kept by reference,
        /// not copied.
        /// </summary>
        private List<int> indexesToRemove;
        private bool removing;
        private int geometryIndex;
        private int profundidad;
        /// <summary>
        /// Number of members dropped so far; compared with the index count at the end.
        /// </summary>
        private int borrados;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="removeAt">The position to delete.</param>
        /// <param name="target">The sink that will receive the modified
        /// geography.</param>
        public RemoveGeographySink(int removeAt, IGeographySink target)
            : this(new List<int>() { removeAt }, target)
        {
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        /// <param name="removeAt">The indexes of the elements to remove.</param>
        /// <param name="target">The sink that will receive the modified
        /// geography.</param>
        public RemoveGeographySink(List<int> removeAt, IGeographySink target)
        {
            // Only negative indexes are refused here; indexes past the end are detected when the
            // collection closes.
            foreach (int i in removeAt)
            {
                if (i < 0)
                    throw new IndexOutOfRangeException("removeAt");
            }
            this.indexesToRemove = removeAt;
            this.targetSink = target;
            this.profundidad = -1;
            this.geometryIndex = -1;
            this.borrados = 0;
        }

        #region IGeographySink Implementation

        /// <summary>
        /// See <see cref="IGeographySink.AddLine"/>.
        /// </summary>
        public void AddLine(double latitude, double longitude, double? z, double? m)
        {
            if (!removing)
            {
                targetSink.AddLine(latitude, longitude, z, m);
            }
        }

        /// <summary>
        /// See <see cref="IGeographySink.BeginFigure"/>.
        /// </summary>
        public void BeginFigure(double latitude, double longitude, double? z, double? m)
        {
            if (!removing)
            {
                targetSink.BeginFigure(latitude, longitude, z, m);
            }
        }

        /// <summary>
        /// See <see cref="IGeographySink.BeginGeography"/>.
        /// </summary>
        public void BeginGeography(OpenGisGeographyType type)
        {
            profundidad++;
            switch (profundidad)
            {
                case 0:
                    switch (type)
                    {
                        case OpenGisGeographyType.Point:
                        case OpenGisGeographyType.Polygon:
                        case OpenGisGeographyType.LineString:
                            throw new ArgumentException("Geography must be a COLLECTION");
                        default:
                            targetSink.BeginGeography(type);
                            break;
                    }
                    break;
                case 1:
                    geometryIndex++;
                    // Set once per direct member and held through its nested levels, so its
                    // figures and children are dropped too.
                    removing = indexesToRemove.Contains(geometryIndex);
                    if (!removing)
                    {
                        targetSink.BeginGeography(type);
                    }
                    else
                    {
                        borrados++;
                    }
                    break;
                default:
                    if (!removing)
                    {
                        targetSink.BeginGeography(type);
                    }
                    break;
            }
        }

        /// <summary>
        /// See <see cref="IGeographySink.EndFigure"/>.
        /// </summary>
        public void EndFigure()
        {
            if (!removing)
            {
                targetSink.EndFigure();
            }
        }

        /// <summary>
        /// See <see cref="IGeographySink.EndGeography"/>.
        /// </summary>
        public void EndGeography()
        {
            profundidad--;
            if (!removing)
            {
                targetSink.EndGeography();
            }
            // Back at the collection level, the next member is evaluated afresh.
            if (profundidad == 0)
            {
                removing = false;
            }
            // Fewer removals than requested means an index was past the end; duplicate indexes
            // count once, so they also throw.
            if (profundidad == -1 && borrados != this.indexesToRemove.Count)
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// See <see cref="IGeographySink.SetSrid"/>.
        /// </summary>
        public void SetSrid(int srid)
        {
            targetSink.SetSrid(srid);
        }

        #endregion
    }
}
