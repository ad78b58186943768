/*
 * An internal key for a polygon built from provincia, municipio, agregado, zona and poligono, all
 * set once in the constructor. Equality requires all five fields to match, and the hash is a
 * weighted sum of those same fields, so equal keys always hash alike. clParcela and clRecinto
 * embed an instance and read its properties to build their own query parameters.
 */
using System;

namespace Bratetia.DataModel
{
    internal class clPoligono : IClave
    {
        byte provincia;
        int municipio;
        int agregado;
        byte zona;
        int poligono;

        public clPoligono(byte provincia, int municipio, int agregado, byte zona, int poligono)
        {
            this.provincia = provincia;
            this.municipio = municipio;
            this.agregado = agregado;
            this.zona = zona;
            this.poligono = poligono;
        }

        /// <summary>
        /// Provincia
        /// </summary>
        public byte Provincia
        {
            get
            {
                return provincia;
            }
        }

        /// <summary>
        /// Municipio
        /// </summary>
        public int Municipio
        {
            get
            {
                return municipio;
            }
        }

        /// <summary>
        /// Agregado
        /// </summary>
        public int Agregado
        {
            get
            {
                return agregado;
            }
        }

        /// <summary>
        /// Zona
        /// </summary>
        public byte Zona
        {
            get
            {
                return zona;
            }
        }

        /// <summary>
        /// Poligono
        /// </summary>
        public int Poligono
        {
            get
            {
                return poligono;
            }
        }

        public override int GetHashCode()
        {
            // Example: provincia 1, municipio 2, agregado 0, zona 0 and poligono 5 give 101 + 206
            // + 0 + 0 + 545 = 852.
            return provincia * 101 +
                municipio * 103 +
                agregado * 105 +
                zona * 107 +
                poligono * 109;
        }

        public override bool Equals(object pol)
        {
            // A null argument or any other runtime type, including a subclass, returns false
            // before the cast below can throw.
            if (object.Equals(pol, null) ||
                GetType() != pol.GetType())
            {
                return false;
            }
            clPoligono other = (clPoligono)pol;
            return provincia == other.provincia &&
     municipio == other.municipio &&
     agregado == other.agregado &&
     zona == other.zona &&
     poligono == other.poligono;
        }

        #region IClave Members

        public object[] GetQueryParams()
        {
            // The values come in constructor order, and clParcela and clRecinto repeat this same
            // order before adding their own fields.
            return new object[] { 
                Provincia, 
                Municipio, 
                Agregado,
                Zona,
                Poligono
            };
        }

        /// <summary>
        /// Explicit implementation that returns null, because a polygon has no enclosing polygon;
        /// it can only be reached through an IClave reference.
        /// </summary>
        IClave IClave.Poligono
        {
            get { return null; }
        }

        #endregion
    }
}
