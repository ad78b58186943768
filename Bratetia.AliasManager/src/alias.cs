/*
 * Supplies dropdown values for string properties in a property grid through TypeConverter standard
 * values. For a property named Layer, AliasComboEditor offers the feature names of a DDM file when
 * the edited object's DdmFile gives a path. Otherwise it offers every alias registered in
 * DataAliasManager. AliasFieldsComboEditor offers either the DDM layers holding the chosen feature
 * or the registered columns of the chosen alias. Both editors read the edited object by
 * reflection. The second uses the static DDMReader loaded by the first, so its DDM branch returns
 * nothing until a layer list has been built.
 */
#region Using directives

using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using Bratetia.DinaMap;

#endregion

namespace Bratetia.AliasManager
{
	public class AliasComboEditor : StringConverter
	{
		/// <summary>
		/// Path of the DDM file last read into ddmReader. Comparing with EndsWith lets a repeated
		/// path skip the reload.
		/// </summary>
		private string loadedDDM = null;
		/// <summary>
		/// Shared by all instances and read by AliasFieldsComboEditor, which needs it already
		/// loaded.
		/// </summary>
		internal static DDMReader ddmReader;

		public AliasComboEditor()
		{ }

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{
			string propName = context.PropertyDescriptor.Name;
			object obj = context.Instance;
			// PropertyTable wraps the real object, so reflection must run on InnerObject to find
			// DdmFile and Layer.
			if (obj is Bratetia.SimpleControls.PropertyTable) 
			{
				obj = (obj as Bratetia.SimpleControls.PropertyTable).InnerObject;
			}
			Type t = obj.GetType();
			PropertyInfo pi = t.GetProperty("DdmFile");
            try
            {
			    if(pi != null && pi.GetValue( obj, null )!=null && propName.Equals("Layer") ) 
			    {
				    object value = pi.GetValue( obj, null );
				    Type vt = value.GetType();
				    PropertyInfo vpiPathDDM= vt.GetProperty("PathDDM");
				    PropertyInfo vpiHuso= vt.GetProperty("Huso");

				    if ( vpiPathDDM.GetValue( value, null ) != null && 
					    !vpiPathDDM.GetValue( value, null ).ToString().Equals("") )
				    {
					    // Huso is converted to text and parsed, so a value of 30 becomes the short
					    // 30. A non-numeric value throws and ends in the empty collection below.
					    return new StandardValuesCollection(GetDDMLayers(vpiPathDDM.GetValue( value, null).ToString(), short.Parse( vpiHuso.GetValue(value,null).ToString()) ) );
				    }
			    }
			    return new StandardValuesCollection(GetAlias());

            }
            catch (Exception) { }
			// Reached only after an exception in the block above, and the grid then shows no
			// choices.
			return new StandardValuesCollection( null );
		}

		/// <summary>
		/// Returning false lets the user type a value that is not in the list.
		/// </summary>
		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			return false;
		}

		private string[] GetAlias()
		{
			ArrayList alias = new ArrayList();
			foreach(IdAliasValues val in DataAliasManager.LayerAliasCollection)
			{
				alias.Add( val.Alias );
			}
			return (string[])alias.ToArray( typeof(string) );
		}

		private string[] GetDDMLayers( string pathDDM, short huso)
		{
			ArrayList names = new ArrayList();
			if ( ddmReader == null ) 
			{
				ddmReader = new DDMReader();
			}
			if ( loadedDDM == null || !loadedDDM.EndsWith( pathDDM ) ) 
			{
				loadedDDM = pathDDM;
				ddmReader.ReadDDM( loadedDDM, huso );
			}

			SortedList features = ddmReader.PryDDM.FeaturesNameId;
			foreach ( string name in features.Keys ) 
			{
				names.Add( name );
			}


			return (string[])names.ToArray( typeof(string) );
		}
	}

	public class AliasFieldsComboEditor : StringConverter
	{
		public AliasFieldsComboEditor()
		{
		}

		public override bool GetStandardValuesSupported(ITypeDescriptorContext context) 
		{
			return true;
		}

		public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) 
		{
			object obj = context.Instance;
			if (obj is Bratetia.SimpleControls.PropertyTable) 
			{
				obj = (obj as Bratetia.SimpleControls.PropertyTable).InnerObject;
			}
			Type t = obj.GetType();
			PropertyInfo piLayer = t.GetProperty("Layer");
			// Without a Layer property there is nothing to filter by.
			if (piLayer == null) 
			{
				return new StandardValuesCollection( null );
			}
			PropertyInfo pi = t.GetProperty("DdmFile");
            try
            {
                if (pi != null && pi.GetValue(obj, null) != null)
                {
                    object value = pi.GetValue(obj, null);
                    Type vt = value.GetType();
                    PropertyInfo vpiPathDDM = vt.GetProperty("PathDDM");

                    if (vpiPathDDM.GetValue(value, null) != null &&
                        !vpiPathDDM.GetValue(value, null).ToString().Equals(""))
                    {
                        return new StandardValuesCollection(GetDDMLayers(piLayer.GetValue(obj, null).ToString()));
                    }
                }

                return new StandardValuesCollection(GetColumns(piLayer.GetValue(obj, null).ToString()));
            }
            catch (Exception) { }

			return new StandardValuesCollection( null );
		}

		public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) 
		{
			return false;
		}
		
		/// <summary>
		/// Aliases are matched trimmed and case-insensitively, and the loop does not stop at the
		/// first hit. When two entries share an alias, the later entry's columns are returned, and
		/// no match gives an empty array.
		/// </summary>
		private string[] GetColumns(string layerAlias)
		{
			ArrayList colums = new ArrayList();
			foreach(IdAliasValues val in DataAliasManager.LayerAliasCollection)
			{
				if ( val.Alias.ToUpper().Trim().Equals( layerAlias.ToUpper().Trim() ) )
				{
					colums = val.Columns;
				}
			}
			return (string[])colums.ToArray( typeof(string) );
		}

		private string[] GetDDMLayers( string layerAlias)
		{
			ArrayList names = new ArrayList();
			// If AliasComboEditor has not loaded a DDM yet, no layers are offered.
			if ( AliasComboEditor.ddmReader != null ) 
			{
				// A layer alias missing from FeaturesNameId gives null, which throws here and is
				// caught in GetStandardValues.
				int featureId = int.Parse( AliasComboEditor.ddmReader.PryDDM.FeaturesNameId[layerAlias].ToString() );
				SortedList layers = AliasComboEditor.ddmReader.PryDDM.LayerNameLayerId;
				// Keeps each layer name whose feature list in IdLayerIdFeature contains the
				// feature id.
				foreach ( string name in layers.Keys ) 
				{
					object key = layers[name];
					ArrayList features = (ArrayList)AliasComboEditor.ddmReader.PryDDM.IdLayerIdFeature[key];
					if ( features != null && features.Contains( featureId ) ) 
					{
						names.Add( name );
					}
				}
			}


			return (string[])names.ToArray( typeof(string) );
		}
	}
}
