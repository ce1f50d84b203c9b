using quameVik.CoreFoundation;

namespace Langben.Lang.Cn
{
    /// <summary>
    /// Texts of the language pack, looked up by their names in the current language file
    /// (LanguageInterface); a text the file lacks gives its name, as LangInfo does.
    /// </summary>
    public static class Lang
    {
        public static string Package_ManageChinese
        {
            get { return LanguageInterface.Instance().GetString("Package_ManageChinese"); }
        }

        public static string Package_ManageChineseBracket
        {
            get { return LanguageInterface.Instance().GetString("Package_ManageChineseBracket"); }
        }
    }
}
