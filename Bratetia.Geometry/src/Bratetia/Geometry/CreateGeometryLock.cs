/*
 * Builds a lock geometry around areas: each area is buffered by BUFFER_INFLADO (default 7200),
 * simplified with TOLERANCIA_SIMPLIFY (default 65), then combined with the original. The
 * collection overload does this for each area and unions all the results.
 */
using System;
using System.Linq;

namespace Bratetia.Geometry
{
    public class CreateGeometryLock
    {
        double _bufferInflado = 7200;
        double _toleranciaParaSimplify = 65;

        public CreateGeometryLock()
        {
        }

        public double BUFFER_INFLADO
        {
            get { return _bufferInflado; }
            set { _bufferInflado = value; }
        }

        public double TOLERANCIA_SIMPLIFY
        {
            get { return _toleranciaParaSimplify; }
            set { _toleranciaParaSimplify = value; }
        }

        public GAreaCollection GeneraGeometriaBloqueo(GArea gaBase)
        {
            GAreaCollection gacBase = new GAreaCollection();
            
            int cont = gacBase.Add(gaBase.Clone());
            gacBase = PolyBoolOp.Buffer(gacBase, _bufferInflado, false);
            gacBase.Simplify(_toleranciaParaSimplify);
            // A positive buffer is unioned with the original so the original stays covered; a zero
            // or negative one is intersected with it, keeping the result within the original.
            if (_bufferInflado > 0)
            {
                gacBase = PolyBoolOp.Union(gaBase, gacBase, false);
            }
            else
            {

                gacBase = PolyBoolOp.Intersection(gacBase, gaBase, false);
            }
            return gacBase;
        }

        public GAreaCollection GeneraGeometriaBloqueo(GAreaCollection gacBase)
        {
            GAreaCollection gacResult = new GAreaCollection();
            foreach (var ga in gacBase)
            {
                var gaResult = GeneraGeometriaBloqueo(ga);
                foreach (var item in gaResult)
                {
                    gacResult.Add(item);
                }
            }
            gacResult = PolyBoolOp.Union(gacResult, false);
            return gacResult;
        }
    }
}
