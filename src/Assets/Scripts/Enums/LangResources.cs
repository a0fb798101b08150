namespace Assets.Scripts.Enums
{
    /// <summary>
    /// Texts shown to the player, in the current language (Language.Get with key "Group.Name").
    /// </summary>
    public static class LangResources
    {
        public static class Errors
        {
            public static string ErrorConnection { get { return Language.Get("Errors.ErrorConnection"); } }
            public static string ErrorLoginBadWord { get { return Language.Get("Errors.ErrorLoginBadWord"); } }
            public static string ErrorLoginDeviceIdBlacklisted { get { return Language.Get("Errors.ErrorLoginDeviceIdBlacklisted"); } }
            public static string ErrorLoginDeviceIdBlacklistedFormat { get { return Language.Get("Errors.ErrorLoginDeviceIdBlacklistedFormat"); } }
            public static string ErrorLoginIpBlacklisted { get { return Language.Get("Errors.ErrorLoginIpBlacklisted"); } }
            public static string ErrorLoginIpBlacklistedFormat { get { return Language.Get("Errors.ErrorLoginIpBlacklistedFormat"); } }
            public static string ErrorLoginNameForbidden { get { return Language.Get("Errors.ErrorLoginNameForbidden"); } }
            public static string ErrorLoginTooLong { get { return Language.Get("Errors.ErrorLoginTooLong"); } }
            public static string ErrorLoginUnknownError { get { return Language.Get("Errors.ErrorLoginUnknownError"); } }
            public static string ErrorLoginNullPlayerName { get { return Language.Get("Errors.ErrorLoginNullPlayerName"); } }
            public static string EnterRoomFailed { get { return Language.Get("Errors.EnterRoomFailed"); } }
            public static string EnterRoomFailedWrongPassword { get { return Language.Get("Errors.EnterRoomFailedWrongPassword"); } }
            public static string CreateRoomFailed { get { return Language.Get("Errors.CreateRoomFailed"); } }
            public static string CreateRoomFailedExist { get { return Language.Get("Errors.CreateRoomFailedExist"); } }
            public static string CreateRoomFailedNameContainsBadWord { get { return Language.Get("Errors.CreateRoomFailedNameContainsBadWord"); } }
            public static string CreateRoomFailedNameIsTooLong { get { return Language.Get("Errors.CreateRoomFailedNameIsTooLong"); } }
            public static string CreateRoomFailedNameContainsForbiddenCharacters { get { return Language.Get("Errors.CreateRoomFailedNameContainsForbiddenCharacters"); } }
        }

        public static class Messages
        {
            public static string UpdateAvailable { get { return Language.Get("Messages.UpdateAvailable"); } }
            public static string CriticalUpdateAvailable { get { return Language.Get("Messages.CriticalUpdateAvailable"); } }
            public static string ReadOnly { get { return Language.Get("Messages.ReadOnly"); } }
        }

        public static class BanMessages
        {
            public static string BadWords { get { return Language.Get("BanMessages.BadWords"); } }
            public static string InappropriateBehavior { get { return Language.Get("BanMessages.InappropriateBehavior"); } }
            public static string BadWordsInName { get { return Language.Get("BanMessages.BadWordsInName"); } }
            public static string AbuseReported { get { return Language.Get("BanMessages.AbuseReported"); } }
        }
    }
}
