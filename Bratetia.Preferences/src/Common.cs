using System;
using System.IO;
using System.Web.Hosting;
using Bratetia.Preferences.Sqlite;

namespace Bratetia.Preferences
{
	internal class Common
	{
		/// <summary>
		/// Crea el directorio y el fichero de preferencias con su tabla, vacía.
		/// </summary>
		internal static void CreatePreferencesFile(string dir, string file)
		{
			Directory.CreateDirectory(dir);
			PreferencesSQLite prefs = new PreferencesSQLite(Path.Combine(dir, file));
			prefs.Open();
			prefs.Close();
		}

		/// <summary>
		/// Directorio de la aplicación web cuando se ejecuta hospedada; null fuera de ella.
		/// </summary>
		internal static string GetWebDirectory()
		{
			return HostingEnvironment.IsHosted ? HostingEnvironment.ApplicationPhysicalPath : null;
		}

		internal static bool IsHosted()
		{
			return HostingEnvironment.IsHosted;
		}
	}
}
