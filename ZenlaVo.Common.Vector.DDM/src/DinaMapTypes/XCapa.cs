/*
 * Wraps a layer description for a map. It takes the ID and name from the DdmCapa, keeps its themes
 * and related layer IDs, and owns two quadtrees, IxA and IxT, which XEntidad picks for arcs and
 * for texts respectively.
 */
using System.Collections.Generic;
using ZenlaVo.Common.Types.Geometry;
using ZenlaVo.Common.SpatialIndex.Quadtree;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XCapa {

        public XCapa(DdmCapa vc, XMapa mapa) {
            Etiq = true;
            this.DdmCapa = vc;
            ID = vc.ID;
            Nombre = vc.Nombre;
            Mapa = mapa;
            // A name starting with "@" turns Etiq off; every other name leaves it true.
            if (vc.Nombre.StartsWith("@")) {
                Etiq = false;
            }
            Temas = new List<XTema>();
            CapasRelated = new List<int>();
            IxT = new Quadtree();
            IxA = new Quadtree();
        }

        public XCapa(DdmCapa vc, XMapa mapa, int id)
            : this(vc, mapa) {
            // Runs the first constructor, then replaces the ID copied from the DdmCapa.
            ID = id;
        }

        public override string ToString() {
            return Nombre;
        }

        public int ID { get; set; }

        public DdmCapa DdmCapa { get; set; }

        public XMapa Mapa { get; set; }

        public string Nombre { get; private set; }

        public bool Etiq { get; private set; }

        public List<XTema> Temas { get; set; }

        public List<int> CapasRelated { get; set; }

        public ISpatialIndex IxT { get; private set; }

        public ISpatialIndex IxA { get; private set; }

        public bool ContainedInTema(XTema tema) {
            foreach (var item in Temas) {
                // Compares with ==, so matching is by reference unless XTema overloads that
                // operator.
                if (item == tema) {
                    return true;
                }
            }
            return false;
        }

        public List<XArco> Nodo(XPunto p) {
            return new List<XArco>();
        }
    }
}
