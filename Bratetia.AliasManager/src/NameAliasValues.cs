/*
 * Pairs an image alias with a name. The two-argument constructor copies the alias into userName,
 * and isConfig starts true.
 */
namespace Bratetia.AliasManager
{
	public class NameAliasValues
	{
		internal string alias;
		internal string name;
		internal string userName;
		internal bool isConfig = true;
        
		/// <summary>
		/// Leaves alias, name and userName null.
		/// </summary>
		public NameAliasValues()
		{
		}

		public NameAliasValues( string alias, string name )
		{
			this.alias = alias;
			this.name = name;
			this.userName = alias;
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

		public string Name
		{
			get	{ return name; }
			set	{ name = value; }
		}
		public string  UserName
		{
			get	{ return userName; }
			set	{ userName = value; }
		}
	}
}
