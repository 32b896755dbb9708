namespace I2.Loc {

	/// <summary>
	/// The game's terms in the current language.
	/// </summary>
	public static class ScriptLocalization {

		public static string perfect { get { return Get ("perfect"); } }
		public static string excellent { get { return Get ("excellent"); } }
		public static string good { get { return Get ("good"); } }
		public static string ok { get { return Get ("ok"); } }
		public static string combo { get { return Get ("combo"); } }
		public static string new_record { get { return Get ("new_record"); } }

		public static string Get(string term){
			return LocalizationManager.GetTranslation (term);
		}
	}
}
