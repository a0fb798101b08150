// Stand-in for the localisation plug-in's LanguageCode: the languages the game ships strings for.
public enum LanguageCode { EN, RU }
