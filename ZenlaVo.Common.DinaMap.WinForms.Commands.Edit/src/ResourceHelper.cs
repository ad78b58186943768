using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ZenlaVo.Common.DinaMap.WinForms.Commands.Edit
{
	/// <summary>
	/// Reads the cursors embedded in this assembly (src/Resources/*.cur) by their file name.
	/// </summary>
	internal static class ResourceHelper
	{
		public static Cursor LoadEmbeddedCursor(String fileName)
		{
			Assembly assembly = typeof(ResourceHelper).Assembly;
			String resourceName = assembly.GetManifestResourceNames().First(name => name.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase));
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
				return new Cursor(stream);
		}
	}
}
