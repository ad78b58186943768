/*
 * Keeps one process-wide static list of image aliases, each pairing an alias with a name. AddImage
 * stores both values trimmed and uppercased. Every lookup and removal compares case-insensitively
 * and acts only on the first match.
 */
using System;
using System.Collections;

namespace Bratetia.AliasManager
{
	public class ImageAliasManager
	{
		private static ArrayList imageAlias = new ArrayList();

		public static ArrayList ImageAliasCollection
		{
			get { return imageAlias; }
			set	{ imageAlias = value;}
		}
		public ImageAliasManager()
		{
		}
		#region Database image
		/// <summary>
		/// Both arguments must be non-blank, or nothing is added. No duplicate check is made.
		/// </summary>
		public static void AddImage( string alias, string name )
		{
			if ( alias == null || alias.Trim().Equals("") ) 
			{
				return;
			}
			if ( name == null || name.Trim().Equals("") ) 
			{
				return;
			}
			imageAlias.Add( new NameAliasValues(alias.Trim().ToUpper(), name.Trim().ToUpper()) );
		}


		public static void RemoveImageByName( string name )
		{
			int i=-1;
			foreach( NameAliasValues val in imageAlias )
			{
				i += 1;
				if ( val.name.ToUpper().Equals(name.ToUpper()) ) 
				{
					imageAlias.RemoveAt( i );
					return;
				}
			}
		}
		public static void RemoveImageByAlias( string alias )
		{
			int i=-1;
			foreach( NameAliasValues val in imageAlias  )
			{
				i += 1;
				if ( val.alias.ToUpper().Equals(alias.ToUpper()) ) 
				{
					imageAlias.RemoveAt( i );
					return;
				}
			}
		}


		/// <summary>
		/// Returns an empty string, not null, when no alias matches. GetAlias below does the same
		/// for names.
		/// </summary>
		public static string GetName( string alias )
		{
			int i=-1;
			foreach( NameAliasValues val in imageAlias  )
			{
				i += 1;
				if ( val.alias.ToUpper().Equals(alias.ToUpper()) ) 
				{
					return val.name;
				}
			}
			return "";
		}

		public static string GetAlias( string name )
		{
			int i=-1;
			foreach( NameAliasValues val in imageAlias  )
			{
				i += 1;
				if ( val.name.ToUpper().Equals(name.ToUpper()) ) 
				{
					return val.alias;
				}
			}
			return "";
		}

		/// <summary>
		/// Entries start with isConfig true, so this returns true for any stored name unless the
		/// flag was cleared. It returns false when the name is absent.
		/// </summary>
		public static bool IsConfig( string name )
		{
			foreach( NameAliasValues val in imageAlias  )
			{
				if ( val.name.ToUpper().Equals(name.ToUpper()) ) 
				{
					return val.isConfig;
				}
			}
			return false;
		}

		#endregion
	}

}
