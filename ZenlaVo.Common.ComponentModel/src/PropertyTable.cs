#region

using System.Collections;

#endregion

namespace ZenlaVo.Common.ComponentModel
{
	/// <summary>
	/// Esta clase se debería utilizar siempre que el objeto tenga 
	/// la propiedad InnerObject que contenga el objeto subyacente.
	/// </summary>
	public class PropertyTable : PropertyBag
	{
		#region Propiedades y atributos

		/// <summary>
		/// Values are keyed by property name; a name never set reads back as null.
		/// </summary>
		private readonly Hashtable propValues;

		public object InnerObject;

		/// <summary>
		/// Constructor de la clase
		/// </summary>
		public PropertyTable()
		{
			propValues = new Hashtable();
		}

		/// <summary>
		/// Obtiene o establece el valor del objeto en la posición
		/// especificada por 'key'
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public object this[string key]
		{
			get { return propValues[key]; }
			set { propValues[key] = value; }
		}

		/// <summary>
		/// Método que se ejecuta para obtener el valor de un atributo
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGetValue(PropertySpecEventArgs e)
		{
			// The stored value is filled in before the base handler runs, so the base sees it.
			e.Value = propValues[e.Property.Name];

			base.OnGetValue(e);
		}

		/// <summary>
		/// Método que se ejecuta cuando el valor de un atributo cambia
		/// </summary>
		/// <param name="e"></param>
		protected override void OnSetValue(PropertySpecEventArgs e)
		{
			// The exact type test means a nested PropertyTable is stored as its InnerObject, but a
			// subclass of PropertyTable is stored as itself.
			if (e.Value != null && e.Value.GetType() == typeof (PropertyTable)) propValues[e.Property.Name] = ((PropertyTable) e.Value).InnerObject;
			else propValues[e.Property.Name] = e.Value;

			base.OnSetValue(e);
		}

		#endregion
	}
}
