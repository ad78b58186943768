/*
 * Keeps a typed list of Image objects on top of CollectionBase, edited in the property grid as a
 * collection. The mapping methods forward to the inner List and cast to and from Image.
 * SelectItems is the hook the editor calls to create a new element linked to the current data
 * configuration. GetEnumerator returns a nested enumerator, so foreach yields Image values
 * directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using Bratetia.SimpleControls;
using Bratetia.Data;
using Bratetia.Geometry;
using Bratetia.Globalization;
using Bratetia.AliasManager;

namespace Bratetia.Image
{
    public class ImageCollection : CollectionBase, IEditableCollection
    {

        #region Indexador
        public Image this[int index]
        {
            get { return (Image)List[index]; }
            set { List[index] = value; }
        }
        #endregion

        #region Constructores
        public ImageCollection()
        {
        }
        /// <summary>
        /// Copies references only, so both collections then hold the same Image objects.
        /// </summary>
        public ImageCollection(ImageCollection value)
        {
            AddRange(value);
        }
        public ImageCollection(Image[] value)
        {
            AddRange(value);
        }
        #endregion

        #region Implementación de IEditableCollection
        /// <summary>
        /// Método invocado al tratar de añadir un nuevo elemento a la colección.
        /// </summary>
        /// <remarks>
        /// Devuelve un array con un objeto de la clase correspondiente. Si el array tiene más de un objeto
        /// se añade un elemento por cada uno de ellos. Si el array está vacío o es "null" no se añade ningún
        /// elemento a la colección.
        /// </remarks>
        /// <param name="sender"></param>
        /// <returns>
        /// </returns>
        public object[] SelectItems(object sender)
        {
            // sender must be an ImageConfiguration, or the cast throws InvalidCastException. Its
            // DataConfig is shared with the new image so that raster reg keys can be looked up
            // later.
            ImageConfiguration ic = (ImageConfiguration)sender;
            Image image = new Image();
            image.dataConfiguration = ic.DataConfig;
            // Returning a single-item array makes the editor add exactly one image for each
            // request.
            return new Object[] { image };
        }
        #endregion

        #region Propiedad Descripción
        [Browsable(false)]
        public string Caption
        {
            // The caption passes through Translator.T on every read.
            get { return Translator.T(Bratetia.Image.Resources.Parameter.ImageCollection); }
        }
        #endregion

        #region Métodos de Mapping
        public int Add(Image value)
        {
            return List.Add(value);
        }
        public void AddRange(Image[] value)
        {
            // A null array throws when value.Length is read, and an empty array adds nothing.
            for (int i = 0; i < value.Length; i++)
            {
                this.Add(value[i]);
            }
        }
        public void AddRange(ImageCollection value)
        {
            for (int i = 0; i < value.Count; i++)
            {
                this.Add(value[i]);
            }
        }
        public bool Contains(Image value)
        {
            return List.Contains(value);
        }
        public void CopyTo(Image[] array, int index)
        {
            List.CopyTo(array, index);
        }
        public int IndexOf(Image value)
        {
            return List.IndexOf(value);
        }
        public void Insert(int index, Image value)
        {
            List.Insert(index, value);
        }
        /// <summary>
        /// Shadows the base GetEnumerator. foreach binds to this public method and its typed
        /// Current, so loop variables need no cast.
        /// </summary>
        public ImageEnumerator GetEnumerator()
        {
            return new ImageEnumerator(this);
        }
        public void Remove(Image value)
        {
            List.Remove(value);
        }
        #endregion




        public class ImageEnumerator : IEnumerator
        {
            #region Campos
            private readonly IEnumerator enumerator;
            private readonly IEnumerable temp;
            #endregion

            #region Constructores
            /// <summary>
            /// Wraps the enumerator that the collection returns through its IEnumerable interface;
            /// the typed Current casts each element to Image.
            /// </summary>
            public ImageEnumerator(ImageCollection mappings)
            {
                this.temp = mappings;
                this.enumerator = temp.GetEnumerator();
            }
            #endregion

            #region Propiedades
            public Image Current
            {
                get { return (Image)enumerator.Current; }
            }
            object IEnumerator.Current
            {
                get { return enumerator.Current; }
            }
            #endregion

            #region Métodos

            bool IEnumerator.MoveNext()
            {
                return enumerator.MoveNext();
            }

            void IEnumerator.Reset()
            {
                enumerator.Reset();
            }
            /// <summary>
            /// These public copies of the interface members let foreach use the enumerator by
            /// pattern. They and the explicit members forward to the same inner enumerator.
            /// </summary>
            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }
            public void Reset()
            {
                enumerator.Reset();
            }
            #endregion

        }
    }
}
