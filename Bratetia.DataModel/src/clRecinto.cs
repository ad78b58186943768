/*
 * A key for a recinto that wraps a clParcela, and through it a clPoligono, adding a recinto
 * number. Equality and hashing build on the parcela's own, and the query parameters flatten all
 * seven values into one array in constructor order.
 */
namespace Bratetia.DataModel
{
    public class clRecinto : IClave
    {
        private clParcela clpar;
        internal clParcela ClPar
        {
            get
            {
                return clpar;
            }
        }
        private int recinto;
        public int Recinto
        {
            get
            {
                return recinto;
            }
        }

        public clRecinto(byte provincia, int municipio, int agregado, byte zona, int poligono, int par, int recinto)
        {
            clpar = new clParcela(provincia, municipio, agregado, zona, poligono, par);
            this.recinto = recinto;
        }

        public override int GetHashCode()
        {
            // Example: recinto 2 adds 204 to the parcela hash, which already includes parcela
            // times 101 plus the polygon's weighted sum.
            return clpar.GetHashCode() +
                Recinto * 102;
        }

        public override bool Equals(object rec)
        {
            // An exact type match is required, so a clParcela or a subclass instance never
            // compares equal.
            if (object.Equals(rec, null) ||
                GetType() != rec.GetType())
            {
                return false;
            }
            clRecinto other = (clRecinto)rec;
            // clParcela.Equals compares the polygon and the parcela number, so this requires all
            // seven fields to match.
            return clpar.Equals(other.ClPar) &&
                Recinto == other.Recinto;
        }

        public object[] GetQueryParams()
        {
            return new object[] {
                ClPar.Pol.Provincia,
                ClPar.Pol.Municipio,
                ClPar.Pol.Agregado,
                ClPar.Pol.Zona,
                ClPar.Pol.Poligono,
                ClPar.Parcela,
                Recinto
            };
        }

        public IClave Poligono
        {
            // Returns the polygon two levels down rather than the parcela, so every key type
            // reports the same kind of enclosing IClave.
            get { return this.clpar.Pol; }
        }
    }
}
