/*
 * Keeps one process-wide registry of layer aliases, each an IdAliasValues entry holding an alias,
 * an id, column names and a user name. AddAlias normalises the alias and appends an entry. The
 * lookup and removal methods scan the list in order and act on the first entry that matches: by
 * id, by alias compared case-insensitively, or by Nombre compared exactly. The state is static, so
 * every caller, including the property-grid editors, shares the same list.
 */
using System;
using System.Collections;

namespace Bratetia.AliasManager
{
	public class DataAliasManager
	{
		private static ArrayList layerAlias = new ArrayList();
		private static ArrayList tablesData = new ArrayList();

		/// <summary>
		/// Replacing the list through the setter changes the registry seen by every lookup and by
		/// the editors' dropdowns.
		/// </summary>
		public static ArrayList LayerAliasCollection
		{
			get { return layerAlias; }
			set	{ layerAlias = value;}
		}
		public DataAliasManager()
		{
		}
		
		/// <summary>
		/// A negative id or a blank alias is dropped silently. Duplicates are not checked, so later
		/// lookups return the entry added first.
		/// </summary>
		public static void AddAlias( string alias, long id, ArrayList columns , string userName  )
		{
			if ( id < 0 ) 
			{
				return;
			}
			if ( alias == null || alias.Trim().Equals("") ) 
			{
				return;
			}
			layerAlias.Add( new IdAliasValues(alias.Trim().ToUpper(), id , columns , userName) );
		}


		public static void RemoveAlias( long id )
		{
			int i=-1;
			// Removal returns at the first match, so the list is not changed while enumeration
			// goes on.
			foreach( IdAliasValues val in layerAlias  )
			{
				i += 1;
				if ( val.Id == id ) 
				{
					layerAlias.RemoveAt( i );
					return;
				}
			}
		}
		public static void RemoveAlias( string alias )
		{
			int i=-1;
			foreach( IdAliasValues val in layerAlias  )
			{
				i += 1;
				if ( val.alias.ToUpper().Equals(alias.ToUpper()) ) 
				{
					layerAlias.RemoveAt( i );
					return;
				}
			}
		}

		public static string GetAlias( long id )
		{
			int i=-1;
			foreach( IdAliasValues val in layerAlias  )
			{
				i += 1;
				if ( val.Id == id ) 
				{
					return val.alias;
				}
			}
			return "";
		}

		public static long GetId( string alias )
		{
			int i=-1;
			foreach( IdAliasValues val in layerAlias  )
			{
				i += 1;
				if ( val.alias.ToUpper().Equals(alias.ToUpper()) ) 
				{
					return val.id;
				}
			}
			return -1;
		}
		/// <summary>
		/// Nombre is matched case-sensitively. Entries added through AddAlias have a null Nombre,
		/// so they never match here.
		/// </summary>
		public static long GetIdByNameLayer( string nameTabla )
		{
			if (String.IsNullOrEmpty(nameTabla)) return -1;
			foreach (IdAliasValues val in layerAlias)
			{
				if (!String.IsNullOrEmpty(val.Nombre) &&
					val.Nombre == nameTabla) return val.Id;
			}
			return -1;
		}
		public static string ExistePorNombre( string nombreTabla )
		{
			if (String.IsNullOrEmpty(nombreTabla)) return "";
			foreach( IdAliasValues val in layerAlias  )
			{
				if ( !String.IsNullOrEmpty(val.Nombre) && 
					val.Nombre == nombreTabla) 
				{
					return val.Nombre;
				}
			}
			return "";
		}
		/// <summary>
		/// An id of 0 from GetId counts as not found and leads to the second scan with EqualPrefix.
		/// </summary>
		public static long GetIdPrefix( string alias )
		{
			long id = GetId( alias );
			if ( id > 0 ) 
			{
				return id;
			}
			int i=-1;
			foreach( IdAliasValues val in layerAlias )
			{
				i += 1;
				if ( EqualPrefix( val.Alias.ToUpper(), alias.ToUpper()) ) 
				{
					return val.id;
				}
			}
			return -1;
		}
		public static bool IsConfig( long id )
		{
			foreach( IdAliasValues val in layerAlias  )
			{
				if ( val.id == id ) 
				{
					return val.isConfig;
				}
			}
			return false;
		}
		private static bool EqualPrefix( string s1, string s2 )
		{
			return s1.ToUpper().Equals( s2.ToUpper() );
		}
	}
}
