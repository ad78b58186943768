using System;
using System.Collections;
using Bratetia.Geometry;

namespace Bratetia.Geometry
{
    /// <summary>
    /// colección de BitmapEx
    /// </summary>
    public class BitmapExCollection : CollectionBase
    {
        #region constructores
        /// <summary>
        /// crea una colección vacia
        /// </summary>
        public BitmapExCollection()
        {
        }
        /// <summary>
        /// crea la colección añadiendo los mismos
        /// elementos de la colección que se pasa
        /// </summary>
        /// <param name="value">elementos de una colección</param>
        public BitmapExCollection(BitmapExCollection value)
        {
            this.AddRange(value);
        }
        /// <summary>
        /// Crea una nueva instancia con el tamaño
        /// de un array inicial de objetos
        /// </summary>
        /// <param name="value">array de objetos</param>
        public BitmapExCollection(BitmapEx[] value)
        {
            this.AddRange(value);
        }
        #endregion
        #region métodos
        /// <summary>
        /// recuper el objeto almacenado en ese
        /// índice
        /// </summary>
        public BitmapEx this[int index]
        {
            // The cast throws if something other than a BitmapEx reached the list through the
            // untyped IList.
            get { return ((BitmapEx)(List[index])); }
            set { List[index] = value; }
        }
        /// <summary>
        /// añade un objeto al final de la colección.
        /// </summary>
        public int Add(BitmapEx value)
        {
            return (List.Add(value));
        }
        /// <summary>
        /// añade un array de objetos a este collecction
        /// </summary>
        public void AddRange(BitmapEx[] value)
        {
            for (int i = 0; (i < value.Length); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }
        /// <summary>
        /// añade todos los objetos de
        /// una collection BitmapEx a este collection
        /// </summary>
        /// <param name="value">collection</param>
        public void AddRange(BitmapExCollection value)
        {
            for (int i = 0; (i < value.Count); i = (i + 1))
            {
                this.Add(value[i]);
            }
        }
        /// <summary>
        /// comprueba si un determinado objeto está en la colección
        /// </summary>
        public bool Contains(BitmapEx value)
        {
            return List.Contains(value);
        }
        /// <summary>
        /// copia los elementos de la collection a un 
        /// array de BitmapEx
        /// </summary>
        /// <param name="array">array de BitmapEx</param>
        /// <param name="index">posición en el array</param>
        public void CopyTo(BitmapEx[] array, int index)
        {
            List.CopyTo(array, index);
        }
        /// <summary>
        /// mira la posición de un objeto en la colección
        /// </summary>
        public int IndexOf(BitmapEx value)
        {
            return List.IndexOf(value);
        }
        /// <summary>
        /// inseja un objeto en una posición determinada
        /// </summary>
        public void Insert(int index, BitmapEx value)
        {
            List.Insert(index, value);
        }
        /// <summary>
        /// recupera los elementos
        /// </summary>
        public new BitmapExEnumerator GetEnumerator()
        {
            return new BitmapExEnumerator(this);
        }
        /// <summary>
        /// elimina un objeto de la colección
        /// </summary>
        public void Remove(BitmapEx value)
        {
            List.Remove(value);
        }
        #endregion
        #region BitmapExEnumerator
        /// <summary>
        /// enumerto de la colección
        /// </summary>
        public class BitmapExEnumerator : IEnumerator
        {
            private IEnumerator enumerator;
            private IEnumerable temp;

            /// <summary>
            /// constructor
            /// </summary>
            /// <param name="mappings">lista de BitmapEx</param>
            public BitmapExEnumerator(BitmapExCollection mappings)
            {
                this.temp = ((IEnumerable)(mappings));
                this.enumerator = temp.GetEnumerator();
            }
            /// <summary>
            /// elemento actual
            /// </summary>
            public BitmapEx Current
            {
                get
                {
                    return ((BitmapEx)(enumerator.Current));
                }
            }
            object IEnumerator.Current
            {
                get
                {
                    return enumerator.Current;
                }
            }
            /// <summary>
            /// siguiente elemento
            /// </summary>
            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }
            bool IEnumerator.MoveNext()
            {
                return enumerator.MoveNext();
            }
            /// <summary>
            /// reinicia la enumeración
            /// </summary>
            public void Reset()
            {
                enumerator.Reset();
            }
            void IEnumerator.Reset()
            {
                enumerator.Reset();
            }
        }
        #endregion
  
    }
}
