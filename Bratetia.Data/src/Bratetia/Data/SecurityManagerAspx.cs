using System;
using System.Data;

namespace Bratetia.Data
{
	public class SecurityManagerAspx
	{
		private AccesoASPX m_accesoAspx;
		private bool m_isSecurityEnabled;
		private SecurityConfig m_securityConfig = new SecurityConfig();
		private System.Collections.Hashtable m_htUserLayerMask = new System.Collections.Hashtable();// para mantener los permisos por clave y capa

		public SecurityManagerAspx(AccesoASPX accesoAspx)
		{
			m_accesoAspx=accesoAspx;

			DataSet ds=m_accesoAspx.LoadCatalog();
			
			// Memory objects
			DataTable dtObjects = ds.Tables[AccesoASPXStatic.Objects];
			m_securityConfig.LoadObjectsProperties(dtObjects);
			
			// Security enabled
			DataTable dtProperties = ds.Tables[AccesoASPXStatic.Properties];
			// Exactly one [Security] row is expected; a missing row stops construction, and any
			// value other than Yes turns security on... off.
			DataRow[] drsSecurity = dtProperties.Select(AccesoASPXStatic.PropertyName+"='"+AccesoASPXStatic.Security+"'");
			if (drsSecurity==null || drsSecurity.Length==0)
			{
				throw new Exception(Globalization.Translator.T("Cannot find [Security] property in database config properties."));
			}
			if (drsSecurity[0][AccesoASPXStatic.PropertyValue].ToString()==AccesoASPXStatic.Yes)
			{
				m_isSecurityEnabled = true;
			}
			else
			{
				m_isSecurityEnabled = false;
			}
		}
		
		public int GetPermissionMask(DataRow dr, long idLayer)
		{
			// With security off every one of the six permission bits (32|16|8|4|2|1) is granted
			// without reading the layer or the row.
			if (!m_isSecurityEnabled) {return 32 | 16 | 8 | 4 | 2 | 1 ;}
			// access control
			
			// get environment value		
			Layer layer = GetLayer(idLayer);
			if (layer==null)
			{
				return 0;
			}
			
			// Layers with a parent get no permissions here, only top-level layers are evaluated.
			if (layer.idLayerParent>0)
			{
				return 0;
			}
			
			int nElementCount = layer.scopes.Length;
			int nRowIndex = 0;
			int nColumnCount;
			
			// A layer with no scopes yields 0, so it is denied rather than left at full
			// permission.
			if (nElementCount<=0) {return 0;}
			
			string[] aScopes = null;
			int[] aScopesValues = null ;
			int permission=32 | 16 | 8 | 4 | 2 | 1 ;// se inicializa a todos los permisos
			int finalPermission=32 | 16 | 8 | 4 | 2 | 1 ;// se inicializa a todos los permisos
			string sTheKey="";
			for (nRowIndex = 0; nRowIndex < nElementCount; nRowIndex++)
			{
				nColumnCount = layer.scopes[nRowIndex].columns.Length;
				aScopes = new string[nColumnCount];
				aScopesValues = new int[nColumnCount];
				// seteamos la clave inicial
				sTheKey=layer.objectName.Trim().PadRight(20,'*');
				for (short j = 0; j < nColumnCount; j++)
				{
					aScopes[j] = layer.scopes[nRowIndex].columns[j].scopeType;
					if (layer.scopes[nRowIndex].columns[j].Name==AccesoASPXStatic.CodigoError)
					{
						aScopesValues[j] = 0;
						// una condicionante:  los codigoError valen 0
					}
					else
					{
						// I know that entity scope property names always are the name of scope column perpendicular
						// id layer need an id environment
						aScopesValues[j] = int.Parse(dr[layer.scopes[nRowIndex].columns[j].Name].ToString());
					}

					sTheKey=sTheKey+aScopes[j].Trim().PadRight(20,'*');
					sTheKey=sTheKey+aScopesValues[j].ToString().PadRight(20,'*');
				}
				
				// revisamos el hashtable antes de acceder a la BBDD
				if (m_htUserLayerMask.ContainsKey(sTheKey))
				{
					permission=(int)m_htUserLayerMask[sTheKey];
				}
				else
				{
					// accedemos a permisos en la BBDD
					permission = m_accesoAspx.GetPermissionMask("",layer.objectName,aScopes,aScopesValues, 32 | 16 | 8 | 4 | 2 | 1);
					m_htUserLayerMask.Add(sTheKey,permission);// se añade al hashtable para colgar el tema sucesivamente de memoria
				}

				// Scopes combine by AND: a bit survives only if every scope grants it, e.g. 63 & 5
				// = 5, then 5 & 4 = 4.
				finalPermission&=permission;
			}
			return finalPermission;
		}

		private Layer GetLayer(long idLayer)
		{
			return m_securityConfig.DameCapa(idLayer);
		}

	}
}
