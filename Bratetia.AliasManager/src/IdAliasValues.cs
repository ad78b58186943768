/*
 * Holds one registered layer alias: the alias, id, optional Nombre, user name, a config flag that
 * starts true, and a column list.
 */
using System.Collections;

namespace Bratetia.AliasManager
{
	public class IdAliasValues
	{
		internal string nombre;
		internal string alias;
		internal long id;
		internal string userName;
		internal bool isConfig = true;
		internal ArrayList columns = new ArrayList();

		public IdAliasValues()
		{
		}

		public IdAliasValues( string alias, long id, ArrayList columns, string userName )
		{
			this.construyeIdAliasValues( alias, id, columns, userName, null );
		}

		public IdAliasValues( string alias, long id, ArrayList columns, string userName, string nombre )
		{
			this.construyeIdAliasValues( alias, id, columns, userName, nombre );
		}

		/// <summary>
		/// A null userName falls back to the alias. A null columns list keeps the empty ArrayList
		/// from the field initializer. A non-null list is stored by reference, so the caller's
		/// later changes show up here.
		/// </summary>
		private void construyeIdAliasValues( string alias, long id, ArrayList columns, string userName, string nombre )
		{
			this.nombre = nombre;
			this.alias = alias;
			this.id = id;
			this.userName = (userName == null ? alias : userName);
			if ( columns != null ) 
			{
				this.columns = columns;
			}
		}

		public bool IsConfig
		{
			get	{ return isConfig; }
			set	{ isConfig = value; }
		}
		public string Alias
		{
			get	{ return alias; }
			set	{ alias = value; }
		}

		public string Nombre
		{
			get	{ return nombre; }
			set	{ nombre = value; }
		}
		
		public long Id
		{
			get	{ return id; }
			set	{ id = value; }
		}
		public string UserName 
		{
			get {return userName;}
			set {userName = value;}
		}
		/// <summary>
		/// The setter turns null into a new empty list, so readers such as the fields editor can
		/// enumerate Columns without a null check.
		/// </summary>
		public ArrayList Columns
		{
			get	{ return columns; }
			set	{ 
				if ( value == null ) 
				{
					columns = new ArrayList();
				}
				else
				{
					columns = value; 
				}
			}
		}
	}
}
