/*
 * Each player-facing text is a static property that passes its key to Language.Get on every read,
 * grouped into nested classes for errors, messages, ban notices and window captions. Nothing is
 * stored here, so each read returns whatever Language.Get gives at that moment, while a caller
 * that keeps the string keeps that value. Property names and key strings are separate literals:
 * renaming a property leaves its key unchanged, and a mistyped key is not caught by the compiler.
 */
namespace Assets.Scripts.Enums
{
    /// <summary>
    /// Texts shown to the player, in the current language (Language.Get with key "Group.Name").
    /// </summary>
    public static class LangResources
    {
        /// <summary>
        /// Failure texts for login, rooms, uploads and the connection; every key here starts with
        /// Errors, matching the class name.
        /// </summary>
        public static class Errors
        {
            /// <summary>
            /// ErrorConnection and ErrorConnectionLost below are separate keys, so the two can read
            /// differently.
            /// </summary>
            public static string ErrorConnection { get { return Language.Get("Errors.ErrorConnection"); } }
            public static string ErrorLoginBadWord { get { return Language.Get("Errors.ErrorLoginBadWord"); } }
            public static string ErrorLoginDeviceIdBlacklisted { get { return Language.Get("Errors.ErrorLoginDeviceIdBlacklisted"); } }
            /// <summary>
            /// The Format entries are distinct keys from the plain ones beside them; this class
            /// only looks them up and does no formatting itself.
            /// </summary>
            public static string ErrorLoginDeviceIdBlacklistedFormat { get { return Language.Get("Errors.ErrorLoginDeviceIdBlacklistedFormat"); } }
            public static string ErrorLoginIpBlacklisted { get { return Language.Get("Errors.ErrorLoginIpBlacklisted"); } }
            public static string ErrorLoginIpBlacklistedFormat { get { return Language.Get("Errors.ErrorLoginIpBlacklistedFormat"); } }
            public static string ErrorLoginNameForbidden { get { return Language.Get("Errors.ErrorLoginNameForbidden"); } }
            public static string ErrorLoginTooLong { get { return Language.Get("Errors.ErrorLoginTooLong"); } }
            /// <summary>
            /// The unknown-error and null-name texts are keys of their own, apart from the specific
            /// login refusals.
            /// </summary>
            public static string ErrorLoginUnknownError { get { return Language.Get("Errors.ErrorLoginUnknownError"); } }
            public static string ErrorLoginNullPlayerName { get { return Language.Get("Errors.ErrorLoginNullPlayerName"); } }
            /// <summary>
            /// Room failures come as a general key plus keys for specific causes; choosing among
            /// them is left to the caller.
            /// </summary>
            public static string EnterRoomFailed { get { return Language.Get("Errors.EnterRoomFailed"); } }
            public static string EnterRoomFailedWrongPassword { get { return Language.Get("Errors.EnterRoomFailedWrongPassword"); } }
            public static string CreateRoomFailed { get { return Language.Get("Errors.CreateRoomFailed"); } }
            public static string CreateRoomFailedExist { get { return Language.Get("Errors.CreateRoomFailedExist"); } }
            public static string CreateRoomFailedNameContainsBadWord { get { return Language.Get("Errors.CreateRoomFailedNameContainsBadWord"); } }
            public static string CreateRoomFailedNameIsTooLong { get { return Language.Get("Errors.CreateRoomFailedNameIsTooLong"); } }
            public static string CreateRoomFailedNameContainsForbiddenCharacters { get { return Language.Get("Errors.CreateRoomFailedNameContainsForbiddenCharacters"); } }
            /// <summary>
            /// Error is the bare key Errors.Error, not tied to any one failure.
            /// </summary>
            public static string Error { get { return Language.Get("Errors.Error"); } }
            public static string UploadFileFailed { get { return Language.Get("Errors.UploadFileFailed"); } }
            public static string ErrorConnectionLost { get { return Language.Get("Errors.ErrorConnectionLost"); } }
        }

        /// <summary>
        /// Prompts, confirmations and notices; keys start with Messages.
        /// </summary>
        public static class Messages
        {
            /// <summary>
            /// UpdateAvailable and CriticalUpdateAvailable are separate keys, so the two notices
            /// can differ in wording.
            /// </summary>
            public static string UpdateAvailable { get { return Language.Get("Messages.UpdateAvailable"); } }
            public static string CriticalUpdateAvailable { get { return Language.Get("Messages.CriticalUpdateAvailable"); } }
            public static string ReadOnly { get { return Language.Get("Messages.ReadOnly"); } }
            public static string EnterWorldName { get { return Language.Get("Messages.EnterWorldName"); } }
            public static string PleaseEnterWorldName { get { return Language.Get("Messages.PleaseEnterWorldName"); } }
            public static string EnglishOnly { get { return Language.Get("Messages.EnglishOnly"); } }
            public static string SpecialCharacter { get { return Language.Get("Messages.SpecialCharacter"); } }
            /// <summary>
            /// OverwriteRoom and OverwriteRoomConfirm are looked up independently; showing one or
            /// both is the caller's choice.
            /// </summary>
            public static string OverwriteRoom { get { return Language.Get("Messages.OverwriteRoom"); } }
            public static string OverwriteRoomConfirm { get { return Language.Get("Messages.OverwriteRoomConfirm"); } }
            public static string DeleteRoomConfirm { get { return Language.Get("Messages.DeleteRoomConfirm"); } }
            public static string EnterNameInput { get { return Language.Get("Messages.EnterNameInput"); } }
            public static string EnterNameLabel { get { return Language.Get("Messages.EnterNameLabel"); } }
            public static string EnterNameMessage { get { return Language.Get("Messages.EnterNameMessage"); } }
            public static string EnterPassword { get { return Language.Get("Messages.EnterPassword"); } }
            public static string CreateWorldInSingleFirst { get { return Language.Get("Messages.CreateWorldInSingleFirst"); } }
            public static string RateUsMessage { get { return Language.Get("Messages.RateUsMessage"); } }
            public static string DoYouLikeWorld { get { return Language.Get("Messages.DoYouLikeWorld"); } }
            public static string SaveWorldTitle { get { return Language.Get("Messages.SaveWorldTitle"); } }
            public static string SaveWorldProposal { get { return Language.Get("Messages.SaveWorldProposal"); } }
            public static string Warning { get { return Language.Get("Messages.Warning"); } }
            public static string WorldIsCorrupted { get { return Language.Get("Messages.WorldIsCorrupted"); } }
            /// <summary>
            /// The two sleep refusals are separate keys, one for each reason named.
            /// </summary>
            public static string YouCanOnlySleepAtNight { get { return Language.Get("Messages.YouCanOnlySleepAtNight"); } }
            public static string YouCantSleepMonstersNearby { get { return Language.Get("Messages.YouCantSleepMonstersNearby"); } }
        }

        /// <summary>
        /// Ban notice texts; keys start with BanMessages and, like every property here, are looked
        /// up on each read.
        /// </summary>
        public static class BanMessages
        {
            public static string BadWords { get { return Language.Get("BanMessages.BadWords"); } }
            public static string InappropriateBehavior { get { return Language.Get("BanMessages.InappropriateBehavior"); } }
            public static string BadWordsInName { get { return Language.Get("BanMessages.BadWordsInName"); } }
            public static string AbuseReported { get { return Language.Get("BanMessages.AbuseReported"); } }
        }

        /// <summary>
        /// Captions for common window buttons and titles; keys start with Windows.
        /// </summary>
        public static class Windows
        {
            /// <summary>
            /// Ok and Cancel go through Language.Get too, so button captions follow the same lookup
            /// as the other texts.
            /// </summary>
            public static string Ok { get { return Language.Get("Windows.Ok"); } }
            public static string Cancel { get { return Language.Get("Windows.Cancel"); } }
            public static string Search { get { return Language.Get("Windows.Search"); } }
            public static string Information { get { return Language.Get("Windows.Information"); } }
        }
    }
}
