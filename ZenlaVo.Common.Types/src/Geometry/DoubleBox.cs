using System;
using System.Collections.Generic;
using System.Globalization;

namespace ZenlaVo.Common.Types.Geometry
{
    /// <summary>
    /// Caja (rectángulo alineado con los ejes) en coordenadas double
    /// </summary>
    public class DoubleBox : IEquatable<DoubleBox>
    {
        #region Constructores
        public DoubleBox()
        {
        }

        /// <summary>
        /// Las esquinas se ordenan: una caja dada como (xMin, yMax, xMax, yMin) queda igual
        /// </summary>
        public DoubleBox(double xMin, double yMin, double xMax, double yMax)
        {
            XMin = Math.Min(xMin, xMax);
            YMin = Math.Min(yMin, yMax);
            XMax = Math.Max(xMin, xMax);
            YMax = Math.Max(yMin, yMax);
        }

        public DoubleBox(DoubleBox box) : this(box.XMin, box.YMin, box.XMax, box.YMax)
        {
        }

        /// <summary>
        /// Caja de <paramref name="width"/> por <paramref name="height"/> centrada en <paramref name="center"/>
        /// </summary>
        public DoubleBox(DoublePoint center, double width, double height)
            : this(center.X - width / 2, center.Y - height / 2, center.X + width / 2, center.Y + height / 2)
        {
        }
        #endregion

        #region Propiedades
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double XMax { get; set; }
        public double YMax { get; set; }

        public double Width
        {
            get { return XMax - XMin; }
        }

        public double Height
        {
            get { return YMax - YMin; }
        }

        /// <summary>
        /// Límite oeste (XMin)
        /// </summary>
        public double West
        {
            get { return XMin; }
        }

        /// <summary>
        /// Límite norte (YMax)
        /// </summary>
        public double North
        {
            get { return YMax; }
        }

        /// <summary>
        /// Nuevo punto en el centro de la caja
        /// </summary>
        public DoublePoint Center
        {
            get { return new DoublePoint((XMin + XMax) / 2, (YMin + YMax) / 2); }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Unión de dos cajas en una caja nueva; una caja nula no cuenta, y con las dos nulas
        /// devuelve null
        /// </summary>
        public static DoubleBox Union(DoubleBox box1, DoubleBox box2)
        {
            if (box1 == null)
                return box2 == null ? null : new DoubleBox(box2);
            var result = new DoubleBox(box1);
            if (box2 != null)
                result.Expand(box2);
            return result;
        }

        /// <summary>
        /// Unión de las cajas no nulas; null si no hay ninguna
        /// </summary>
        public static DoubleBox Union(IEnumerable<DoubleBox> boxes)
        {
            DoubleBox result = null;
            foreach (var box in boxes)
            {
                result = Union(result, box);
            }
            return result;
        }

        /// <summary>
        /// Unión de las cajas de las geometrías que tienen forma
        /// </summary>
        public static DoubleBox Union(IEnumerable<IGeometryEntity> entities)
        {
            DoubleBox result = null;
            foreach (var entity in entities)
            {
                if (entity != null && entity.Shape != null)
                    result = Union(result, entity.Shape.Box);
            }
            return result;
        }

        /// <summary>
        /// Amplía esta caja para que contenga <paramref name="box"/>
        /// </summary>
        public void Expand(DoubleBox box)
        {
            XMin = Math.Min(XMin, box.XMin);
            YMin = Math.Min(YMin, box.YMin);
            XMax = Math.Max(XMax, box.XMax);
            YMax = Math.Max(YMax, box.YMax);
        }

        /// <summary>
        /// Amplía esta caja para que contenga <paramref name="point"/>
        /// </summary>
        public void Expand(DoublePoint point)
        {
            XMin = Math.Min(XMin, point.X);
            YMin = Math.Min(YMin, point.Y);
            XMax = Math.Max(XMax, point.X);
            YMax = Math.Max(YMax, point.Y);
        }

        /// <summary>
        /// Separa cada lado <paramref name="delta"/> hacia fuera (hacia dentro si es negativo)
        /// </summary>
        public void Inflate(double delta)
        {
            Inflate(delta, delta);
        }

        /// <summary>
        /// Separa los lados izquierdo y derecho <paramref name="dx"/> y los inferior y superior
        /// <paramref name="dy"/>; el ancho crece 2*dx y el alto 2*dy
        /// </summary>
        public void Inflate(double dx, double dy)
        {
            XMin -= dx;
            XMax += dx;
            YMin -= dy;
            YMax += dy;
        }

        /// <summary>
        /// Desplaza la caja sin cambiar su tamaño
        /// </summary>
        public void Move(double dx, double dy)
        {
            XMin += dx;
            XMax += dx;
            YMin += dy;
            YMax += dy;
        }

        /// <summary>
        /// Mueve la caja, sin cambiar su tamaño, para que su centro quede en <paramref name="point"/>
        /// </summary>
        public void CenterAt(DoublePoint point)
        {
            var center = Center;
            Move(point.X - center.X, point.Y - center.Y);
        }

        /// <summary>
        /// Intercambia los ejes X e Y
        /// </summary>
        public void Transpose()
        {
            double xMin = XMin, xMax = XMax;
            XMin = YMin;
            XMax = YMax;
            YMin = xMin;
            YMax = xMax;
        }

        /// <summary>
        /// El punto está dentro de la caja o en su borde
        /// </summary>
        public bool Contains(DoublePoint point)
        {
            return point.X >= XMin && point.X <= XMax && point.Y >= YMin && point.Y <= YMax;
        }

        /// <summary>
        /// La caja <paramref name="box"/> está entera dentro de esta
        /// </summary>
        public bool Contains(DoubleBox box)
        {
            return box.XMin >= XMin && box.XMax <= XMax && box.YMin >= YMin && box.YMax <= YMax;
        }

        /// <summary>
        /// Las cajas se cortan o se tocan
        /// </summary>
        public bool Overlaps(DoubleBox box)
        {
            return box.XMin <= XMax && box.XMax >= XMin && box.YMin <= YMax && box.YMax >= YMin;
        }

        /// <summary>
        /// Las cajas se solapan; <see cref="Overlaps"/>
        /// </summary>
        public bool Solapa(DoubleBox box)
        {
            return Overlaps(box);
        }
        #endregion

        #region Igualdad
        public bool Equals(DoubleBox box)
        {
            return box != null && XMin == box.XMin && YMin == box.YMin && XMax == box.XMax && YMax == box.YMax;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DoubleBox);
        }

        public override int GetHashCode()
        {
            return XMin.GetHashCode() ^ (YMin.GetHashCode() * 397) ^ (XMax.GetHashCode() * 17) ^ (YMax.GetHashCode() * 31);
        }
        #endregion

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}, {2} {3}", XMin, YMin, XMax, YMax);
        }
    }
}
