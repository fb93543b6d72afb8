/*
 * Resolves every public static string font field to a content path once, in the static
 * constructor, by reflecting over the class's own fields and looking each field name up in a table
 * of base font names. The folder prefix is the current Localization.Lang subfolder under Fonts
 * when that folder exists under Content, and the shared Fonts\all\ folder otherwise. ALL_FONTS
 * ends up holding each distinct resolved path once, so callers can load every font without loading
 * any twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENRELIX.Code.GUI
{
    public static class Fonts
    {
		static Fonts()
		{
			// Keys must match the public static string field names exactly, because each such
			// field is looked up here by name; a field with no entry makes baseNames[fi.Name]
			// throw and the type initializer fail. Several fields share a base font, for example
			// SMALL_LETTERS and TINY_LETTERS.
			Dictionary<string, string> baseNames = new Dictionary<string, string>
			{
				{"DEBUG",                       "MonospaceTypewriterBold14"},
				{"SMALL_LETTERS",               "CreditValleyBold22"},
				{"TINY_LETTERS",                "CreditValleyBold22"},
				{"BIG_LETTERS",                 "CreditValleyBold48"},
	        	{"SUBTITLES",                   "CreditValleyBold36"},
	        	{"UI_TEXT",                     "CreditValleyBold26"},
	        	{"MENU_TITLE",                  "CreditValleyBold48"},
	        	{"HUD_TITLE",                   "CreditValleyBoldSpaced22"},
	        	{"MENU",                        "CreditValleyBoldSpaced16"},
	        	{"BUTTON",                      "CreditValleyBold48"},
	        	{"MENU_DESCRIPTION",            "CreditValleySpaced22"},
	        	{"MEDIUM_LETTERS",              "CreditValleyBold36"},
	        	{"CONVERSATION",                "CreditValley22"},
	        	{"CREDIT_LETTERS_LARGE",        "CreditValleyBold56"},
	        	{"CREDIT_LETTERS_TINY",         "CreditValleyBold30"},
	        	{"CREDIT_LETTERS_MEDIUM",       "CreditValleyBold40"},
	        	{"ARSENAL_NAMES",               "CreditValleyBold28"},
                {"VICTORY_SCREEN_BULLET_LINE",  "CreditValleyItalics48"},
				{"DAMAGE_TEXT",                 "CreditValleyBoldItalic28"},
				{"THOUGHT_BUBBLE",              "CreditValleyBoldItalic28"},
				{"LEADERBOARD_NUMBERS",         "MonospaceTypewriterBold30"},
			};

			// ALL_FONTS is returned here as well, but the string type check below skips it because
			// it is a List.
			var fieldInfos = typeof(Fonts).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
			ALL_FONTS = new List<string>(fieldInfos.Length);

			// The existence check runs against the Content folder, so the language folder is used
			// only when it is actually present on disk.
			string path = "Fonts\\" + Localization.Lang + "\\";
			if (!System.IO.Directory.Exists(FENRELIX.Code.Helpers.CustomContentManager.ConvertWinPath("Content\\" + path)))
			{
				path = "Fonts\\all\\";
			}

			foreach (var fi in fieldInfos)
			{
				if (fi.FieldType != typeof(string))
					continue;

				// For example, SMALL_LETTERS becomes path + "CreditValleyBold22". The readonly
				// static field can still be set here through reflection because the static
				// constructor is running.
				string font = path + baseNames[fi.Name];
				fi.SetValue(null, font);
				// The Contains check keeps shared fonts from being listed twice: TINY_LETTERS
				// resolves to the same path as SMALL_LETTERS and adds nothing new.
				if (!string.IsNullOrEmpty(font) && !ALL_FONTS.Contains(font))
					ALL_FONTS.Add(font);
			}

			// The list capacity was sized to the field count, which includes ALL_FONTS itself and
			// any fields that share a font, so the extra capacity is released here.
			ALL_FONTS.TrimExcess();
		}

        /// <summary>
        /// Holds the distinct font paths in field-reflection order. It is filled only by the static
        /// constructor above.
        /// </summary>
        public static readonly List<string> ALL_FONTS;

        public static readonly string SMALL_LETTERS;
		public static readonly string DEBUG;
        public static readonly string TINY_LETTERS;
        public static readonly string BIG_LETTERS;
        public static readonly string SUBTITLES;
        public static readonly string UI_TEXT;
        public static readonly string MENU_TITLE;
        public static readonly string HUD_TITLE;
        public static readonly string MENU;
        public static readonly string BUTTON;
        public static readonly string MENU_DESCRIPTION;
        public static readonly string MEDIUM_LETTERS;
        public static readonly string CONVERSATION;
        public static readonly string CREDIT_LETTERS_LARGE;
        public static readonly string CREDIT_LETTERS_TINY;
        public static readonly string CREDIT_LETTERS_MEDIUM;
        public static readonly string ARSENAL_NAMES;
        public static readonly string VICTORY_SCREEN_BULLET_LINE;
        public static readonly string DAMAGE_TEXT;
        public static readonly string THOUGHT_BUBBLE;
        public static readonly string LEADERBOARD_NUMBERS;
    }
}
