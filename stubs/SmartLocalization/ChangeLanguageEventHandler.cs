// Stand-in for SmartLocalization.ChangeLanguageEventHandler (Smart Localization): the handler of LanguageManager.OnChangeLanguage.
namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);
}
