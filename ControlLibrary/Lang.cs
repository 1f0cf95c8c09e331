using System.Globalization;

namespace ControlLibrary
{
    public static class Lang
    {
        // UI が日本語か
        public static bool isJapan => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja";
    }
}
