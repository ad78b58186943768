/*
 * Rewrites polygon rings to a chosen winding while passing every other call straight to a target
 * geometry sink. Within a Polygon, each figure is buffered until EndFigure decides whether to
 * reverse it and replays it to the target. Coordinates go in ring and z/m in ringAdditional, at
 * matching indexes. figureIndex counts figures since the last BeginGeometry, so figure 0 gets the
 * shell action and every later figure the holes action.
 */
using System.Collections.Generic;
using Bratetia.Argos.Sinks.Rings.NTS;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks.Rings 
{
    public class ChangeRingOrientationSink: IGeometrySink
    {
        ERingOrientationAction shellOri;
        ERingOrientationAction holesOri;
        IGeometrySink target;
        List<Coordinate> ring;
        List<AdditionalData> ringAdditional;
        OpenGisGeometryType currentType;
        /// <summary>
        /// Reset by each BeginGeometry, so every polygon nested in a multipolygon or collection
        /// starts again with its shell.
        /// </summary>
        int figureIndex;
        CGAlgorithms alg;

        public ChangeRingOrientationSink(ERingOrientationAction shellOrientation, ERingOrientationAction holesOrientation, IGeometrySink targetSink)
        {
            shellOri = shellOrientation;
            holesOri = holesOrientation;
            target = targetSink;
            ring = new List<Coordinate>();
            ringAdditional = new List<AdditionalData>();
            alg = new CGAlgorithms();
        }

        #region IGeometrySink Members

        public void AddLine(double x, double y, double? z, double? m)
        {
            // Polygon points are held back; the target sees them only when EndFigure replays the
            // ring.
            if (currentType == OpenGisGeometryType.Polygon)
            {
                ring.Add(new Coordinate(x, y));
                ringAdditional.Add(new AdditionalData(z, m));
            }
            else
            {
                target.AddLine(x, y, z, m);
            }
        }

        public void BeginFigure(double x, double y, double? z, double? m)
        {
            if (currentType == OpenGisGeometryType.Polygon)
            {
                // Clearing the buffers leaves only this figure in them; the first point is always
                // stored, so the ring is never empty at EndFigure.
                ring.Clear();
                ringAdditional.Clear();
                ring.Add(new Coordinate(x, y));
                ringAdditional.Add(new AdditionalData(z, m));
            }
            else
            {
                target.BeginFigure(x, y, z, m);
            }
        }

        public void BeginGeometry(OpenGisGeometryType type)
        {
            currentType = type;
            figureIndex = 0;
            // The type is forwarded at once, so the target sees the polygon begin before any of
            // its replayed rings.
            target.BeginGeometry(type);
        }

        public void EndFigure()
        {
            if (currentType == OpenGisGeometryType.Polygon)
            {
                // DoNothing and Reverse need no geometric test; only the SetClockWise and
                // SetCounterClockWise actions ask IsCCW, and they reverse a ring that winds the
                // other way.
                ERingOrientationAction targetOri = figureIndex == 0 ? shellOri : holesOri;
                bool invert;
                switch (targetOri)
                {
                    case ERingOrientationAction.DoNothing:
                        invert = false;
                        break;
                    case ERingOrientationAction.Reverse:
                        invert = true;
                        break;
                    default:
                        bool isCCW = alg.IsCCW(ring);
                        invert = (targetOri == ERingOrientationAction.SetClockWise && isCCW) ||
                            (targetOri == ERingOrientationAction.SetCounterClockWise && !isCCW);
                        break;
                }

                IEnumerable<Coordinate> points = invert ? InvertirAnillo(ring) : ring;
                int index = 0;
                double x, y;
                double? z, m;
                int realIndex;
                foreach (Coordinate c in points)
                {
                    x = c.X;
                    y = c.Y;
                    if (invert)
                    {
                        // When the ring is reversed, position index holds the point stored at
                        // Count−1−index, so z and m stay with their own coordinate; in a 5-point
                        // ring the first replayed point takes ringAdditional[4].
                        realIndex = ring.Count - index - 1;
                    }
                    else
                    {
                        realIndex = index;
                    }

                    z = ringAdditional[realIndex].z;
                    m = ringAdditional[realIndex].m;

                    // The first replayed point opens the figure on the target, so a reversed ring
                    // starts from its old last point.
                    if (index > 0)
                    {
                        target.AddLine(x, y, z, m);
                    }
                    else
                    {
                        target.BeginFigure(x, y, z, m);
                    }
                    index ++;
                }
            }
            // Runs for every figure, polygon or not, and always closes the target's figure after
            // any replay.
            figureIndex++;
            target.EndFigure();
        }

        public void EndGeometry()
        {
            target.EndGeometry();
        }

        public void SetSrid(int srid)
        {
            target.SetSrid(srid);
        }

        #endregion

        /// <summary>
        /// Lazily yields the list from last to first without copying it, so ring must not change
        /// while the replay loop reads it.
        /// </summary>
        private IEnumerable<Coordinate> InvertirAnillo(List<Coordinate> anillo)
        {
            for (int i = anillo.Count - 1; i >= 0; i--)
            {
                yield return anillo[i];
            }
        }

        struct AdditionalData
        {
            internal double? z;
            internal double? m;

            public AdditionalData(double? Z, double? M)
            {
                z = Z;
                m = M;
            }
        }


    }
}
