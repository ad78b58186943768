using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Bratetia.SimpleControls;
using Bratetia.Geometry;
using Bratetia.Globalization;
using Metadata;

namespace Bratetia.Image.WMTS
{
    /// <summary>
    /// Colección para la gestión de las capas seleccionadas.
    /// </summary>
    public class WmtsImageCollection : System.Collections.CollectionBase, IEditableCollection
    {
        /// <summary>
        /// Constructor de la clase WmtsImageCollection.
        /// </summary>
        public WmtsImageCollection() { }

        /// <summary>
        /// Constructor de la clase WmtsImageCollection.
        /// Con una coleccion de WmtsImageCollection como parámetro.
        /// </summary>
        /// <param name="value">WmtsImageCollection objeto como parámetro</param>
        public WmtsImageCollection(WmtsImageCollection value) { this.AddRange(value); }

        /// <summary>
        /// Constructor de la clase WmtsImageCollection.
        /// Con un vector de WmtsImage como parámetro.
        /// </summary>
        /// <param name="value">Vector de WmtsImage</param>
        public WmtsImageCollection(WmtsImage[] value){ this.AddRange(value); }

        [Browsable(false)]
        public string Caption
        {
            get { return Translator.T("WmtsImageCollection"); }
        }

        /// <summary>
        /// Comprueba si la colección contiene un elemento con el nombre indicado.
        /// </summary>
        /// <param name="imageName">Cadena con el nombre a buscar</param>
        /// <returns>Devuelve un valor lógico indicando si contiene o no el elemento</returns>
        public bool Contains(string imageName)
        {
            
            foreach (WmtsImage w in this)
            {
                if (w.Name == imageName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Opens the selection dialog and adds only the selected layers that are not already images
        /// of the provider. Returns only the newly added images.
        /// </summary>
        public object[] SelectItems(object sender)
        {
            
            WmtsImageProvider wip = (WmtsImageProvider)sender;
            
            // Se crea a lista de capas ya seleccionadas
            string[] listaCapas = new string[wip.Images.Count];
            for (int i = 0; i < listaCapas.Length; i++)
			{
			    listaCapas[i] = wip.Images[i].Name;
			}
            // Lanzo la ventana para elegir nuevas capas
            LayerSelectionForm wmtsForm = new LayerSelectionForm(listaCapas, wip);
            // Si se cancela el diálogo no se añade ninguna capa.
            DialogResult result = wmtsForm.ShowDialog();
            if (result == DialogResult.Cancel)
            {
                return new WmtsImage[0];
            }

            // Recopilar los datos
            Dictionary<string, InfoWmtsLayer> layersNames = new Dictionary<string, InfoWmtsLayer>();
            // Añado las capas seleccionadas que aún no estaban en las imágenes
            int contador = 0;
            while (contador < wmtsForm.LayerNames.Length)
            {
                // The trimmed name is used for the lookup, so InfoLayers must be keyed by the
                // trimmed name or the lookup throws.
                string nuevaCapa = wmtsForm.LayerNames[contador].Trim();
                if (!wip.Images.Contains(nuevaCapa))
                {
                    // A name repeated in the dialog's list throws here on the second Add.
                    layersNames.Add(nuevaCapa, wmtsForm.InfoLayers[nuevaCapa]);
                }
                contador++;
            }

                WmtsImage[] textImages = new WmtsImage[layersNames.Count];
                int index = 0;
                foreach (var item in layersNames)
                {
                    WmtsImage other = new WmtsImage();
                    InfoWmtsLayer infoChild = item.Value;

                    other.Queryable = Convert.ToString(infoChild.Queryable);
                    other.InfoLayer = infoChild;
                    // Por la lentitud del getCapabilities original
                    other.InfoLayer.UrlService = wip.ServerUrl;
                    // The image takes the layer name from the info, which may differ from the key
                    // it was selected under.
                    other.Name = item.Value.NameLayer;
                    textImages[index] = other;
                    index++;
                }
                wip.Images.AddRange(textImages);
                return textImages;
            
        }

        #region Métodos de la Colección


        /// <summary>
        /// Devolverá un elemento en concreto de la colección usado para leer datos de la colección.
        /// </summary>
        public WmtsImage this[int index]
        {
            get { return (WmtsImage)this.List[index]; }
            set { this.List[index] = value; }
        }

        /// <summary>
        /// Añade un objeto a la colección
        /// </summary>
        /// <param name="value">Es un objeto del tipo WmtsImage</param>
        public int Add(WmtsImage value)
        { return this.List.Add(value); }

        /// <summary>
        /// Añade un vector de WmtsImage a la coleccion
        /// </summary>
        /// <param name="value">Es el vector a añadir </param>
        public void AddRange(WmtsImage[] value)
        {
            for (int i = 0; i < value.Length; i++)
            {
                this.Add(value[i]);
            }
        }

        /// <summary>
        /// Añade una coleccion de WmtsImageCollection a la colección.
        /// </summary>
        /// <param name="value">La coleción que se añadirá.</param>
        public void AddRange(WmtsImageCollection value)
        {
            for (int i = 0; i < value.Count; i++)
            {
                this.Add(value[i]);
            }
        }

        /// <summary>
        /// Dice si la colección contiene el objeto.
        /// </summary>
        public bool Contains(WmtsImage value)
        { return this.List.Contains(value); }

        /// <summary>
        /// Copia los elementos de la colección a un vector a partir de un indice dado
        /// </summary>
        public void CopyTo(WmtsImage[] array, int index)
        { this.List.CopyTo(array, index); }

        /// <summary>
        /// Buscar un indice en la colección
        /// </summary>
        public int IndexOf(WmtsImage value)
        { return this.List.IndexOf(value); }

        /// <summary>
        /// Insertar valor en una posición dada
        /// </summary>
        public void Insert(int index, WmtsImage value)
        { this.List.Insert(index, value); }

        /// <summary>
        /// Typed enumerator; foreach uses it so items come out as WmtsImage without casts.
        /// </summary>
        public WmtsImageEnumerator GetEnumerator()
        {
            return new WmtsImageEnumerator(this);
        }

        /// <summary>
        /// Eliminar objeto de la colección
        /// </summary> 
        public void Remove(WmtsImage value)
        { this.List.Remove(value); }

        /// <summary>
        /// Wraps the collection's own enumerator; it returns the same items in the same order,
        /// typed as WmtsImage.
        /// </summary>
        public class WmtsImageEnumerator : IEnumerator
        {
            private readonly IEnumerator wrapped;
            private readonly IEnumerable wrapper;

            public WmtsImageEnumerator(WmtsImageCollection mappings)
            {
                wrapper = mappings;
                wrapped = wrapper.GetEnumerator();
            }

            public WmtsImage Current
            {
                get { return (WmtsImage)wrapped.Current; }
            }

            object IEnumerator.Current
            {
                get { return wrapped.Current; }
            }

            bool IEnumerator.MoveNext()
            {
                return wrapped.MoveNext();
            }

            void IEnumerator.Reset()
            {
                wrapped.Reset();
            }

            public bool MoveNext()
            {
                return wrapped.MoveNext();
            }

            public void Reset()
            {
                wrapped.Reset();
            }
        }

        #endregion
    }
}
