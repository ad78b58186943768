/*
 * Drops the direct children at the given indexes from a streamed collection and passes the rest to
 * the target sink. BeginGeometry counts children at depth 1 and sets a removing flag for listed
 * ones; while it is set, every figure, line and nested geometry event is swallowed. When the
 * collection closes, the number of skipped children must equal the list length, or it throws.
 */
using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Collections
{
    public class RemoveGeometrySink: IGeometrySink
    {
        private IGeometrySink targetSink;
        private List<int> indexesToRemove;
        /// <summary>
        /// True from a listed child's BeginGeometry through its own EndGeometry.
        /// </summary>
        private bool removing;
        private int geometryIndex;
        private int profundidad;
        /// <summary>
        /// Count of children actually skipped, compared with indexesToRemove.Count when the
        /// collection closes.
        /// </summary>
        private int borrados;

        public RemoveGeometrySink(int removeAt, IGeometrySink target):
            this(new List<int>(new[] { removeAt }), target)
        {
        }

        public RemoveGeometrySink(List<int> removeAt, IGeometrySink target)
        {
            foreach (int n in removeAt)
                if (n < 0)
                    throw new IndexOutOfRangeException("removeAt");
            indexesToRemove = removeAt;
            targetSink = target;
            profundidad = -1;
            geometryIndex = -1;
            borrados = 0;
        }
        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            if (!removing)
            {
                targetSink.AddLine(x, y, z, m);
            }
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (!removing)
            {
                targetSink.BeginFigure(x, y, z, m);
            }
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {

            profundidad++;
            switch (profundidad)
            {
                case 0:
                    switch (type)
                    {
                        case OpenGisGeometryType.Point:
                        case OpenGisGeometryType.LineString:
                        case OpenGisGeometryType.Polygon:
                            throw new ArgumentException("Geography must be a COLLECTION");
                        default:
                            targetSink.BeginGeometry(type);
                            break;
                    }
                    break;
                case 1:
                    geometryIndex++;
                    // Contains searches the whole list, so indexes may be given in any order.
                    removing = indexesToRemove.Contains(geometryIndex);
                    if (!removing)
                        targetSink.BeginGeometry(type);
                    else
                        borrados++;
                    break;
                default:
                    if (!removing)
                        targetSink.BeginGeometry(type);
                    break;
            }
            

        }

        public void EndFigure()
        {
            if (!removing)
                targetSink.EndFigure();
        }

        public void EndGeometry()
        {
            profundidad--;
            // Forwarding is checked before removing is reset, so a removed child's closing
            // EndGeometry is swallowed too.
            if (!removing)
                targetSink.EndGeometry();
            if (profundidad == 0)
                removing = false;
            // Catches indexes past the last child and duplicates: with list [1,1] only one child
            // is skipped, so 1 != 2 throws. The collection's EndGeometry has already been
            // forwarded when this throws.
            if (profundidad == -1 && borrados != indexesToRemove.Count)
                      throw new IndexOutOfRangeException();
        }

        public void SetSrid(int srid)
        {
            targetSink.SetSrid(srid);
        }

        #endregion
    }
}
