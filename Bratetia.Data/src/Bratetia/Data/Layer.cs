/*
 * Holds one layer's settings: a numeric id, an optional parent id, a display name and an array of
 * scopes. They are exposed as plain properties with component-model attributes, so a property grid
 * can show and edit them. ToString falls back to a fixed label when the name is blank.
 */
using System;

namespace Bratetia.Data
{
	public class Layer
	{
		private long _idLayer;
		private long _idLayerParent;
		
		private string _objectName;
		private Scope[] _scopes;

		public Layer()
		{
			// A fresh instance starts with an empty name and an empty scope array, so ToString and
			// callers looping over scopes do not meet null.
			this._objectName = "";
			
			this._scopes = new Scope[0];
		
		}

		public override string ToString()
		{
			// Whitespace-only names also count as blank, because the name is trimmed before the
			// comparison.
			if (this.objectName.Trim() == "")
			{
				return "Sin Capa";
			}
			
			return this.objectName.Trim();
		}
		
		[System.ComponentModel.Description("Id capa Dinanet")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Category("Layer Description")]		
		public long idLayer
		{
			get 
			{
				return _idLayer;
			}
			set
			{
				_idLayer = value;
			}
		}

		
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Category("Layer Description")]	
		[System.ComponentModel.Description("Nombre de la Capa Dinanet")]
		public string objectName{
			get 
			{
				return _objectName;
			}
			set
			{
				_objectName = value;
			}
	
		}
		
		/// <summary>
		/// SecurityConfig.LoadObjectsProperties stores zero here when the parent field of a row
		/// does not parse as a number.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Layer Description")]	
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Si la capa alfanumérica no contiene información de su ubicación geográfica, se debe indicar el nombre de otra capa que sí la tenga y utilice el mismo DN_OID")]		
		public long idLayerParent{
			get 
			{
				return _idLayerParent;
			}
			set
			{
				_idLayerParent = value;
			}
		}

		public Scope[] scopes {
			get 
			{
				return _scopes;
			}
			set
			{
				_scopes = value;
			}
		}

	}
}
