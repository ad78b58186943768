using System;

namespace Bratetia.Preferences
{
	/// <summary>
	/// Usuario y contraseña que devuelve el PasswordManager para una conexión.
	/// </summary>
	public class PasswordData
	{
		private string user;
		private string password;

		public string User
		{
			get { return user; }
			set { user = value; }
		}

		public string Password
		{
			get { return password; }
			set { password = value; }
		}
	}
}
