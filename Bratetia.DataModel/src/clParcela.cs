/*
 * A key for a parcela made of the five clPoligono fields plus a parcela number, all set in the
 * constructor and never changed afterwards. It implements IClave by returning the six values as
 * query parameters in a fixed order and by exposing its enclosing clPoligono as Poligono.
 */
using System;

namespace Bratetia.DataModel
{
    public class clParcela : IClave
    {
        private clPoligono pol;
        internal clPoligono Pol
        {
            get
            {
                return pol;
            }
        }
        private int parcela;
        public int Parcela
        {
            get
            {
                return parcela;
            }
        }

        public clParcela(byte provincia, int municipio, int agregado, byte zona, int poligono, int par)
        {
            pol = new clPoligono(provincia, municipio, agregado, zona, poligono);
            parcela = par;
        }

        public override int GetHashCode()
        {
            // Example: a parcela number of 3 adds 303 to the polygon's hash, so keys in the same
            // polygon differ by multiples of 101.
            return pol.GetHashCode() +
                parcela * 101;
        }

        public override bool Equals(object par)
        {
            // An exact type check is used instead of is, so a subclass instance never equals a
            // clParcela.
            if (object.Equals(par, null) || GetType() != par.GetType())
            {
                return false;
            }
            clParcela other = (clParcela)par;
            return Pol.Equals(other.Pol) &&
                Parcela == other.Parcela;
        }

        #region IClave Members


        public object[] GetQueryParams()
        {
            // The polygon fields come first and parcela comes last, matching the constructor's
            // argument order.
            return new object[] { Pol.Provincia, Pol.Municipio, Pol.Agregado, Pol.Zona, Pol.Poligono, Parcela };
        }

        public IClave Poligono
        {
            get { return this.Pol; }
        }
        #endregion
    }
}
