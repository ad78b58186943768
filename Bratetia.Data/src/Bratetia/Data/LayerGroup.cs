/*
 * Describes a named group of layers that is edited in a property grid. Each group gets a random id
 * when it is constructed and holds the ids of its member layers as boxed longs in an ArrayList. It
 * also records one editable layer id, which starts at -1. ContieneCapa answers membership by
 * scanning that list, and ToString shows the name.
 */
using System.Collections;
using Bratetia.Globalization;
using System.ComponentModel;
using System.Drawing.Design;

namespace Bratetia.Data
{
	/// <summary>
	/// Grupo de capas.
	/// </summary>
	public class LayerGroup : GlobalizedObject
	{
		private string _name = "New Group";
		/// <summary>
		/// Drawn once per instance, so two groups get different ids unless the random draw repeats.
		/// </summary>
		private long _id = Bratetia.Data.DataUtils.Utilidad.DameNumeroAleatorio();
		private ArrayList _layerCollection = new ArrayList();
		private long _editLayer = -1;
		public object parameter;
        #region Constructor
        public LayerGroup()
		{
		}
        #endregion Constructor
        #region Métodos

        /// <summary>
        /// Linear scan that unboxes each element as long, so the list must hold only long values.
        /// </summary>
        public bool ContieneCapa(long idLayer)
        {
            for (int i = 0; i < this.layerCollection.Count; i++)
            {
                if ((long)this.layerCollection[i] == idLayer)
                    return true;
            }
            return false;
        }

        #endregion

        #region Atributos
        [Browsable(true), DisplayName("Nombre")]
        [Category("Capas")]
        [Description("Nombre del grupo de capas")]
        [EditorBrowsable(EditorBrowsableState.Always)]
        public string Name
		{
			get { return _name; }
            set
            {
                _name = value; 
            }
		}

		[Browsable(false)]
		public long Id
		{
			get { return this._id; }
		}

		[Browsable(true), DisplayName("Capas")]
		[Category("Capas")]
		[Description("Lista de capas")]
		[Editor(typeof(LayerGroupTypeEditor2), typeof(UITypeEditor))]
		public ArrayList layerCollection
		{
            get { return this._layerCollection; }
			set { this._layerCollection = value; }
		}

		[Browsable(true)]
		[Category("Capas")]
        [DisplayName("Capa editable")]
        [ReadOnly(true)]
		public long editableLayer
		{
			get { return _editLayer; }
			set { _editLayer = value; }
		}

		
		#endregion

        public override string ToString()
        {
            return _name;
        }
    }
}
