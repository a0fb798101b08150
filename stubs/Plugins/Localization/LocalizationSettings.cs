// Stand-in for the localisation plug-in's LocalizationSettings: language names to codes.
using System;

public static class LocalizationSettings
{
    // A code name such as "EN" or "ru"; an unknown name keeps the current language.
    public static LanguageCode GetLanguageEnum(string langCode)
    {
        LanguageCode code;
        return Enum.TryParse(langCode, true, out code) && Enum.IsDefined(typeof(LanguageCode), code) ? code : Language.CurrentLanguage;
    }
}
