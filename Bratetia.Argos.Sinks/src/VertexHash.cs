/*
 * Groups vertices into unit grid cells for neighbourhood lookups. Each exact coordinate is stored
 * in a Hashtable under a HashCoordinate made by truncating x and y to int, and each cell holds a
 * list of distinct exact coordinates. Lookups by coordinate or by cell return that cell's list,
 * and Count is the number of occupied cells, not of vertices.
 */
using System;
using System.Data.SqlTypes;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SqlServer.Types;

namespace Bratetia.Argos.Sinks
{
    public class VertexHash {
        private Hashtable vertex;

        internal class CoordinateDouble {
            private double x;
            private double y;

            public double X {
                get { return x; }
            }

            public double Y {
                get { return y; }
            }

            internal CoordinateDouble(double x, double y) {
                this.x = x;
                this.y = y;
            }

            public override bool Equals(object obj) {
                CoordinateDouble o = obj as CoordinateDouble;
                if (o == null) return false;
                return o.X == this.X && o.Y == this.Y;
            }

            public override int GetHashCode() {
                // Sum of the two hashes: (1, 2) and (2, 1) share a hash, but Equals tells them
                // apart.
                return this.x.GetHashCode() + y.GetHashCode();
            }

            /// <summary>
            /// Squared distance, with no square root: from (3, 4) to (0, 0) it is 25.
            /// </summary>
            internal double Distance2(double x, double y) {
                double x0 = this.x - x;
                double y0 = this.y - y;
                return x0 * x0 + y0 * y0;
            }
        }

        public class HashCoordinate {
            private int x;
            private int y;

            public int X {
                get { return x; }
                // Changing X or Y of a HashCoordinate already used as a key would leave it under a
                // stale hash.
                set { x = value; }
            }
            public int Y {
                get { return y; }
                set { y = value; }
            }

            public HashCoordinate(int x, int y) {
                this.x = x;
                this.y = y;
            }
            public HashCoordinate(double x, double y) {
                // The cast truncates toward zero: (2.7, -0.5) becomes (2, 0), so every value
                // strictly between -1 and 1 falls in cell 0, which is twice as wide as the others.
                this.x = (int)x;
                this.y = (int)y;
            }

            public override bool Equals(object obj) {
                HashCoordinate o = obj as HashCoordinate;
                if (o == null) return false;
                return o.X == this.X && o.Y == this.Y;
            }

            public override string ToString() {
                return string.Format("HashCoordinate {0},{1}", this.X, this.Y);
            }

            public override int GetHashCode() {
                return this.x.GetHashCode() + y.GetHashCode();
            }
        }

        public VertexHash() {
            vertex = new Hashtable();
        }

        public void Add(double x, double y) {
            CoordinateDouble c = new CoordinateDouble(x, y);
            HashCoordinate h = new HashCoordinate(x, y);
            List<CoordinateDouble> l = new List<CoordinateDouble>();
            if (vertex.ContainsKey(h) == false) {
                l.Add(c);
                vertex[h] = l;
            } else {
                l = (List<CoordinateDouble>)vertex[h];
                // Exact duplicates are ignored; one cell can hold any number of distinct
                // coordinates, e.g. (2.1, 3.9) and (2.8, 3.0) both in cell (2, 3).
                if (l.Contains(c) == false) {
                    l.Add(c);
                }
            }
        }

        internal IEnumerable<CoordinateDouble> GetVertex(double x, double y) {
            HashCoordinate h = new HashCoordinate(x, y);
            return GetVertex(h);
        }
        internal IEnumerable<CoordinateDouble> GetVertex(HashCoordinate c) {
            // Returns the cell's own stored list; an unoccupied cell gives a new empty list.
            if (vertex.ContainsKey(c))
                return (IEnumerable<CoordinateDouble>)vertex[c];
            return new List<CoordinateDouble>();
        }
        internal bool Contains(HashCoordinate c) {
            return vertex.ContainsKey(c);
        }

        internal bool Contains(double x, double y) {
            HashCoordinate c = new HashCoordinate(x, y);
            // Hashtable.Contains makes the same key test as ContainsKey.
            return vertex.Contains(c);
        }

        public int Count {
            get { return vertex.Count; }
        }
    }
}
