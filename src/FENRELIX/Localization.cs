/*
 * Holds the current language code, which defaults to "en" and is stored trimmed and lower-cased
 * ("FR " becomes "fr"). From it the class derives whether the language is Chinese, Japanese or
 * Korean, the ratings image path, and a CJK character test.
 */
namespace FENRELIX
{
    public static class Localization
    {
        public const string DefaultLang = "en";

        public const string CN_DELIMS_START = "，。、；：？！）」』》〉】〕”’…—,.;:?!)]}";

        public static string Lang { get; private set; } = DefaultLang;

        public static bool IsCJK
        {
            get { return Lang == "zh" || Lang == "ja" || Lang == "ko"; }
        }

        public static string RatingsImage
        {
            get { return "Launch\\Rating_" + Lang; }
        }

        public static void setLang(string lang)
        {
            Lang = lang.Trim().ToLowerInvariant();
        }

        public static bool isDefaultLang()
        {
            return Lang == DefaultLang;
        }

        public static bool IsCJKSpecial(char c)
        {
            // CJK, Hangul syllable, compatibility ideograph and fullwidth-form characters always
            // count; the listed punctuation counts only while a CJK language is set.
            if ((c >= '\u2E80' && c <= '\u9FFF') || (c >= '\uAC00' && c <= '\uD7AF') || (c >= '\uF900' && c <= '\uFAFF') || (c >= '\uFF00' && c <= '\uFFEF'))
            {
                return true;
            }
            return IsCJK && CN_DELIMS_START.IndexOf(c) >= 0;
        }
    }
}
