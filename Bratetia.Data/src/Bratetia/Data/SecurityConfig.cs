/*
 * Holds security-server connection settings for a property grid, plus two lookup tables filled
 * from a table of object properties. LoadObjectsProperties must run before the lookups. It splits
 * each row's DESCRIPTION on commas. A row whose first field starts with '#' is filed under that
 * key as an (OSET_NAM, value) pair. Any other row becomes a Layer with one scope of columns, keyed
 * by layer id. DameObjetosBloqueos and DameCapa then read those tables and return null on a
 * missing key.
 */
using System;
using System.Collections;
using Bratetia.Globalization;

namespace Bratetia.Data
{
	public class SecurityConfig:GlobalizedObject
	{
		private int _portConnectionServer;
		private string _IPsecurityServer="";
		private string _objectName="";
		private int _intervaloLimpiezaCache=5;

		/// <summary>
		/// Maps a boxed long layer id to its Layer.
		/// </summary>
		private System.Collections.Hashtable _shapesLayers = new System.Collections.Hashtable();
		/// <summary>
		/// Maps a key from '#'-prefixed descriptions to an ArrayList of two-element string arrays,
		/// each holding an object name and a value.
		/// </summary>
		private System.Collections.Hashtable _shapesObjectNameLayers = new System.Collections.Hashtable();



		public SecurityConfig()
		{
		}

		public void LoadObjectsProperties(System.Data.DataTable dtObjectsProperties)
		{
			int i = 0;  
			int j;
			int iRows = dtObjectsProperties.Rows.Count;
			string[] garray=null;
			string strColumn="";
			string strDomain="";
			
			// Declared outside the loop so the catch block can name the most recent layer built,
			// or an empty name if none was built yet.
			Layer theLayer = new Layer();

			
			try
			{
				for (i=0; i < iRows; i++)
				{
					
					garray = dtObjectsProperties.Rows[i]["DESCRIPTION"].ToString().Split(new Char[] {','});
					// Rows with fewer than two comma-separated fields are skipped without error.
					if (garray.Length >= 2)
					{
						if (garray[0].Substring(0,1)=="#")
						{
							garray[0]=garray[0].Substring(1);
							string strTextKey = garray[0];
							string strTextValue = garray[1];
							string strObjectName = dtObjectsProperties.Rows[i]["OSET_NAM"].ToString();

							// A repeated key appends to the existing list, so one key can gather
							// several object names.
							if (this._shapesObjectNameLayers.ContainsKey(strTextKey))
							{
								ArrayList arr= (ArrayList)this._shapesObjectNameLayers[strTextKey];
								arr.Add(new string[2] {strObjectName, strTextValue});
							}
							else
							{
								ArrayList arr = new ArrayList();
								arr.Add(new string[2] {strObjectName, strTextValue});
								this._shapesObjectNameLayers.Add(strTextKey, arr);
							}
						}
						else
						{
							theLayer = new Layer();
							theLayer.objectName = dtObjectsProperties.Rows[i]["OSET_NAM"].ToString(); 
							// A first field that is not a long aborts the whole load through the
							// catch, while a bad second field only yields parent 0.
							theLayer.idLayer = Int64.Parse(garray[0].Trim());
							long theIdParent = 0; 
							if (Int64.TryParse(garray[1].Trim(), out theIdParent))
							theLayer.idLayerParent = theIdParent;
							else
							theLayer.idLayerParent = 0;
						
							theLayer.scopes = new Scope[1];
							theLayer.scopes[0] = new Scope();
							theLayer.scopes[0].description = ""; 
							// Fields after the first two come in name/domain pairs;
							// "12,0,ROAD,D1,TYPE,D2" gives (6-2)/2 = 2 columns. An odd trailing
							// field makes garray[j+1] throw.
							theLayer.scopes[0].columns = new Column[(garray.Length-2)/2];
							
							for (j=2; j < garray.Length; j=j+2)
							{
								strColumn= garray[j];
								strDomain= garray[j+1];
								
								// The pair starting at index j goes to slot j/2-1, so j=2 fills
								// slot 0 and j=4 fills slot 1.
								theLayer.scopes[0].columns[(j/2) -1]= new Column(strColumn, strDomain);
							}

							// Hashtable.Add throws on a repeated layer id, so a duplicate id ends
							// the load.
							_shapesLayers.Add(theLayer.idLayer, theLayer);
						}
					}
				}
			}catch(Exception ex)
			{
				// Rows loaded before the failure stay in both tables. The logged exception is
				// replaced by a new one naming the layer, without the original as inner exception.
				DataDispatcher.ErrorLogin(ex);
				throw new Exception(string.Format(Translator.T("Error al cargar la capa {0} Desc_Geografica.XX  del objeto de configuración. Revise el formato"), theLayer.objectName));
			}
		}
		
		public ArrayList DameObjetosBloqueos(string app)
		{
			// The lookup key is upper-cased and the Hashtable compares case-sensitively, so only
			// keys stored in upper case can match.
			app = app.ToUpper();
			if (_shapesObjectNameLayers.ContainsKey(app))
			{
				return (ArrayList)_shapesObjectNameLayers[app];
			}
			return null;
		}

		//Configuración asociada al objeto
		public Layer DameCapa(long idCapa)
		{
			if (_shapesLayers.ContainsKey(idCapa))
			{
				return (Layer)_shapesLayers[idCapa];
			}
			return null;
		}

		/// <summary>
		/// With lanzarExcepcion false, a missing id returns an empty string instead of throwing.
		/// </summary>
		public string GetObjectName(long idCapa, bool lanzarExcepcion)
		{
			if (_shapesLayers.ContainsKey(idCapa))
			{
				Layer theLayer = (Layer)_shapesLayers[idCapa];
				return theLayer.objectName;
			}
			else if (lanzarExcepcion)
			{
				throw new Exception(string.Format(Translator.T("No he encontrado el objeto con id capa el objeto {0} en la configuración Desc_geografica capa: {1}. Revise que esté configurado el id que propones."), idCapa));
			}
			else
			{
				return "";
			}
		}




		

		[System.ComponentModel.Category("Gestor de Seguridad")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Description("Dirección IP del Servidor de Seguridad")]
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.DisplayName("Servidor de Seguridad")]		
		public string IPsecurityServer
		{
			get 
			{
				return _IPsecurityServer;
			}
			set
			{
				_IPsecurityServer = value;
			}
		}

		
		
		
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.Category("Gestor de Seguridad")]
		[System.ComponentModel.Description("Puerto utilizado por el Servidor de Seguridad")]
		[System.ComponentModel.DisplayName("Nº de Puerto")]
		[System.ComponentModel.Browsable(true)]
		public int portConnectionServer
		{
			get 
			{
				return _portConnectionServer;
			}
			set
			{
				_portConnectionServer = value;
			}
		}


		

		
		

		/// <summary>
		/// Backed by _objectName, which is separate from any Layer's objectName.
		/// </summary>
		[System.ComponentModel.Browsable(true)]
		[System.ComponentModel.Category("Gestor de Seguridad")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.DisplayName("Nombre del objeto con la información de Capas")]
		[System.ComponentModel.Description("En el Gestor de Seguridad, las Capas son un tipo de objeto. Este atributo se debe rellenar con el nombre de dicho objeto")]
		public string objectType
		{
			get 
			{
				return _objectName;
			}
			set
			{
				_objectName = value;
			}
		}

		[System.ComponentModel.Category("Gestor de Seguridad")]
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)]
		[System.ComponentModel.DisplayName("Tiempo máximo de Caché ( en m. ) ")]
		[System.ComponentModel.Description("Indica el tiempo máximo, en minutos, que puede conservar la información de seguridad. Cuanto mayor sea el tiempo, menor será la necesidad de acceder al Servidor de Seguridad. Se recomienda un mínimo de 10 minutos")]
		[System.ComponentModel.Browsable(true)]
		public int intervaloLimpiezaCache
		{
			get 
			{
				return _intervaloLimpiezaCache;
			}
			set
			{
				_intervaloLimpiezaCache = value;
			}
		}

		

		

	}
}
