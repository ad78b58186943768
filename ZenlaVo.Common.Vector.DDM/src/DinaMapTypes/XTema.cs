/*
 * A theme for one map, built from a DdmTema. The constructor gathers the layers the project lists
 * for the theme's ID and registers the theme in each layer's Temas. It then picks a label layer
 * and creates three empty quadtree indexes. ContainsCapa matches layers by ID rather than by
 * reference.
 */
using System;
using System.Collections.Generic;
using ZenlaVo.Common.SpatialIndex.Quadtree;
using ZenlaVo.Common.Types.Geometry;

namespace ZenlaVo.Common.Vector.DDM.DinaMapTypes
{
    public class XTema
    {
        private XCapa capaEtiq;

        public XTema(DdmTema vt, XMapa mapa)
        {
            DdmTema = vt;
            ID = vt.ID;
            Nombre = vt.Nombre;
            Mapa = mapa;
            NumCamposEtiq = vt.NumCamposEtiq;
            Capas = new List<XCapa>();

            // With no layers in the map, Capas stays empty and the label layer stays null.
            // Otherwise an unknown IdCapaEtiq falls back to the first entry of mapa.Capas.Values.
            if (mapa.Capas.Count > 0)
            {
                List<Int32> nums;
                if(mapa.Pry.CapasDeTemas.TryGetValue(ID, out nums))
                foreach (int c in nums)
                {
                    XCapa capa = mapa.Capas[c];
                    Capas.Add(capa);
                    capa.Temas.Add(this);
                }
                if(!mapa.Capas.TryGetValue(vt.IdCapaEtiq, out capaEtiq))
                    capaEtiq = mapa.Capas.Values[0];
            }

            IxR = new Quadtree();
            IxI = new Quadtree();
            IxP = new Quadtree();
        }

        /// <summary>
        /// Layers are looked up with vt.ID in the chained constructor, before ID is replaced by id.
        /// </summary>
        public XTema(DdmTema vt, XMapa mapa, int id) : this(vt, mapa)
        {
            ID = id;
        }

        public XCapa CapaEtiq
        {
            get { return capaEtiq; }
        }

        public override string ToString()
        {
            return Nombre;
        }

        public int ID { get; private set; }
        public string Nombre { get; private set; }
        public int NumCamposEtiq { get; private set; }
        public DdmTema DdmTema { get; set; }
        public List<XCapa> Capas { get; set; }
        public ISpatialIndex IxR { get; private set; }
        public ISpatialIndex IxI { get; private set; }
        public ISpatialIndex IxP { get; private set; }
        public XMapa Mapa { get; private set; }

        public bool ContainsCapa(XCapa capa)
        {
            foreach (var xCapa in Capas)
            {
                if(xCapa.ID == capa.ID)
                    return true;
            }

            return false;
        }

        public bool ContainsCapa(int idCapa)
        {
            foreach (var xCapa in Capas)
            {
                if (xCapa.ID == idCapa)
                    return true;
            }

            return false;
        }
    }
}
