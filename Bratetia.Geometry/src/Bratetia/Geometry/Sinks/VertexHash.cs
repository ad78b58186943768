using System;
using System.Collections;
using System.Collections.Generic;

namespace Bratetia.Geometry.Sinks
{
    /// <summary>
    /// Hash de vértices agrupados por sus coordenadas enteras.
    /// </summary>
    public class VertexHash
    {
        /// <summary>
        /// Keys are HashCoordinate grid cells (truncated integer X,Y); values are
        /// List&lt;VertexPoint&gt; holding the distinct exact vertices in that cell.
        /// </summary>
        private Hashtable _vertexHash;

        /// <summary>
        /// Constructor para la clase tipo <see cref="VertexHash"/>.
        /// </summary>
        public VertexHash()
        {
            _vertexHash = new Hashtable();
        }

        /// <summary>
        /// Agrega las coordenadas al hash de vertices.
        /// </summary>
        /// <param name="x">Componente x de las coordenadas</param>
        /// <param name="y">Componente y de las coordenadas</param>
        public void Add(double x, double y)
        {
            // Vertices are grouped by the integer part of their coordinates, so (3.7, -0.4) lands
            // in cell (3,0); truncation goes toward zero, so cells 0 in both axes cover the range
            // (-1,1).
            VertexPoint vertex = new VertexPoint(x, y);
            HashCoordinate coord = new HashCoordinate(x, y);
            List<VertexPoint> S = new List<VertexPoint>();
            if (!_vertexHash.ContainsKey(coord))
			{
				S.Add(vertex);
				_vertexHash[coord] = S;
			}
			else
			{
				S = (List<VertexPoint>) _vertexHash[coord];
				// Exact duplicates are stored once; vertices that differ by any amount are kept
				// separately in the same cell.
				if (!S.Contains(vertex))
				{
                    S.Add(vertex);
				}
			}
        }

        internal IEnumerable<VertexPoint> GetPoints(double x, double y)
        {
            HashCoordinate coord = new HashCoordinate(x, y);
            return GetPoints(coord);
        }

        internal IEnumerable<VertexPoint> GetPoints(HashCoordinate hash)
        {
            if (_vertexHash.ContainsKey(hash))
            {
                // The stored list is returned as is, not copied, so callers that change it change
                // the hash.
                return (IEnumerable<VertexPoint>) _vertexHash[hash];
            }
            else return new List<VertexPoint>();
        }

        internal bool ContainsCoordinate(HashCoordinate hash)
        {
            return _vertexHash.ContainsKey(hash);
        }

        internal bool ContainsPoint(double x, double y)
        {
            HashCoordinate coord = new HashCoordinate(x, y);
            // Only the cell is checked, so this is true for any point sharing the truncated
            // coordinates of a stored vertex.
            return _vertexHash.Contains(coord);
        }

        /// <summary>
        /// Retorna el número de coordenadas contenidas dentro del hash.
        /// </summary>
        public int Count
        {
            // Counts occupied cells, not vertices.
            get { return _vertexHash.Count; }
        }
        internal class VertexPoint
        {
            // Private members
            private double _x;
            private double _y;

            internal VertexPoint(double x, double y)
            {
                _x = x;
                _y = y;
            }

            // Public properties
            public double X2
            {
                get { return _x; }
            }

            public double Y2
            {
                get { return _y; }
            }

            // Method overrides
            public override bool Equals(object obj)
            {
                // Equality is exact double comparison, so vertices differing in the last bit are
                // distinct.
                VertexPoint other = obj as VertexPoint;
                if (other == null)
                    return false;
                if (other.X2 != X2)
                    return false;
                if (other.Y2 != Y2)
                    return false;
                return true;
            }
            public override int GetHashCode()
            {
                // Summing the hashes gives (a,b) and (b,a) the same hash; Equals still tells them
                // apart.
                return _x.GetHashCode() + _y.GetHashCode();
            }

            /// <summary>
            /// Squared distance from this vertex to (x, y).
            /// </summary>
            public double DistanceSquared(double x, double y)
            {
                return (_x - x) * (_x - x) + (_y - y) * (_y - y);
            }
        }

        /// <summary>
        /// Tipo de estructura para coordenadas X,Y.
        /// </summary>
        public class HashCoordinate
        {
            int _x;
            int _y;
            public HashCoordinate(int x, int y)
            {
                _x = x;
                _y = y;
            }

            public HashCoordinate(double x, double y)
            {
                // The cast truncates toward zero; values outside the int range give an undefined
                // result in an unchecked context.
                _x = (int) x;
                _y = (int) y;
            }

            /// <summary>
            /// Obtiene o establece le componente x de las coordenadas.
            /// </summary>
            public int X
            {
                get { return _x; }
                set { _x = value; }
            }
            /// <summary>
            /// Obtiene o establece le componente y de las coordenadas.
            /// </summary>
            public int Y
            {
                get { return _y; }
                set { _y = value; }
            }

            public override bool Equals(object obj)
            {
                HashCoordinate other = obj as HashCoordinate;
                if (other == null)
                    return false;
                if (other.X != X)
                    return false;
                if (other.Y != Y)
                    return false;
                return true;
            }

            public override string ToString()
            {
                return string.Format("({0},{1})", X, Y);
            }

            public override int GetHashCode()
            {
                // Same symmetric sum as VertexPoint; cells (1,2) and (2,1) collide in the
                // hashtable but compare unequal.
                return _x.GetHashCode() + _y.GetHashCode();
            }
        }
    }
}
