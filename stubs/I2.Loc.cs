// Stand-in for I2 Localization's runtime (I2.Loc.LocalizationManager): the current language and the
// translation of a term, read from the game's language data, Resources/I2Languages.json
// ({ language: { term: text } }; the first language is the default).
using System.IO;
using System.Linq;
using LitJson;

namespace I2.Loc
{
	public static class LocalizationManager
	{
		static JsonData languages;
		static string current;

		static JsonData Languages
		{
			get { return languages ?? (languages = JsonMapper.ToObject(File.ReadAllText(Path.Combine(UnityEngine.Resources.folder, "I2Languages.json")))); }
		}

		// An unknown language is ignored.
		public static string CurrentLanguage
		{
			get { return current ?? Languages.Keys.First(); }
			set { current = value; }
		}

		public static string GetTranslation(string term)
		{
			var terms = Languages[CurrentLanguage];
			return terms.ContainsKey(term) ? (string)terms[term] : null;
		}
	}
}
