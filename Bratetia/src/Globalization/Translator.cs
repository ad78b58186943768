namespace Bratetia.Globalization
{
	/// <summary>
	/// Translates on-screen texts of the Bratetia libraries through the program's one translator
	/// (ZenlaVo.Common.Types.Globalization.Translator): a text with no translation, or any text
	/// while no translator is set, comes back unchanged.
	/// </summary>
	public static class Translator
	{
		public static string T(string key)
		{
			return ZenlaVo.Common.Types.Globalization.Translator.T(key);
		}

		/// <summary>Translates the texts an object shows (a form and its controls).</summary>
		public static void T(object obj)
		{
			ZenlaVo.Common.Types.Globalization.Translator.T(obj);
		}
	}
}
