/*
 * Stretches coordinates through a lookup matrix: each x or y is taken as a fractional index into
 * the sorted keys of matrix.mX or matrix.mY and replaced by the key value interpolated at that
 * index. Results outside the x1..x2 or y1..y2 range of the matrix throw, Z and M are dropped, and
 * structure calls pass straight through.
 */
using Microsoft.SqlServer.Types;
using System;
using System.Collections.Generic;

namespace Bratetia.Argos.Sinks.Stretching
{
    class StretchFromMatrixSink:IGeometrySink
    {
        private IGeometrySink target;
        private StretchMatrix matrix;

        public StretchFromMatrixSink(IGeometrySink target, StretchMatrix matrix) {
            this.target = target;
            this.matrix = matrix;
        }

        private double GetX(double x) {
            double v = GetValue(x, matrix.mX);
            // The interpolated value must lie within the matrix bounds, inclusive at both ends.
            if (v < matrix.x1 || v > matrix.x2) {
                throw new Exception("Error inesperado. Valor fuera de rango");
            }
            return v;
        }

        private double GetY(double y) {
            double v = GetValue(y, matrix.mY);
            if (v < matrix.y1 || v > matrix.y2) {
                throw new Exception("Error inesperado. Valor fuera de rango");
            }
            return v;
        }

        private double GetValue(double v, SortedList<double, object> l) {
            // With keys 0, 10, 20, 30 and v = 2.25: i1 = 2, r = 0.25, p = 0.75 * 20 + 0.25 * 30 =
            // 22.5.
            int i1 = Convert.ToInt32(Math.Floor(v));
            int i2 = i1 + 1;
            double r = v - i1;
            double p = l.Keys[i1];
            // At the last key (i1 = Count - 1) the fraction is ignored and that key is returned; a
            // negative index or one at or past Count throws from Keys.
            if (r > 0 && (i2) < l.Count) {
                p = (1 - r) * p;
                p += r * l.Keys[i2];
            }
            return p;
        }

        public void AddLine(double x, double y, double? z, double? m) {
            target.AddLine(GetX(x),
                GetY(y), null, null);
        }

        public void BeginFigure(double x, double y, double? z, double? m) {
            target.BeginFigure(GetX(x),
                GetY(y), null, null);
        }

        public void BeginGeometry(OpenGisGeometryType type) {
            target.BeginGeometry(type);
        }

        public void EndFigure() {
            target.EndFigure();
        }

        public void EndGeometry() {
            target.EndGeometry();
        }

        public void SetSrid(int srid) {
            target.SetSrid(srid);
        }
    }
}
