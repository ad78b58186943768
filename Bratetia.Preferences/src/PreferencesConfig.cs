using System;

namespace Bratetia.Preferences
{
	/// <summary>
	/// Dice si las preferencias se guardan en fichero. Un servicio hospedado pone UseMdb a false
	/// y las preferencias quedan sólo en memoria.
	/// </summary>
	public class PreferencesConfig
	{
		private static bool useMdb = true;

		public static bool UseMdb
		{
			get { return useMdb; }
			set { useMdb = value; }
		}

		internal static bool UseFileForGlobalPreferences
		{
			get { return useMdb; }
		}

		internal static bool UseFileForUserPreferences
		{
			get { return useMdb; }
		}
	}
}
