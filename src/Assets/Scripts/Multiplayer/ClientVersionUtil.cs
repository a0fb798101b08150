namespace Assets.Scripts.Multiplayer
{
    public static class ClientVersionUtil
    {
        /// <summary>
        /// Compares dotted versions number by number ("2.10" is above "2.9"); a missing part counts
        /// as 0, a null or non-numeric version as lowest.
        /// </summary>
        public static bool isVersionGreaterThan(string version, string than)
        {
            if (string.IsNullOrEmpty(version))
            {
                return false;
            }

            var a = version.Split('.');
            var b = than.Split('.');
            for (int i = 0; i < a.Length || i < b.Length; i++)
            {
                int x = 0, y = 0;
                if (i < a.Length && !int.TryParse(a[i], out x)) return false;
                if (i < b.Length) int.TryParse(b[i], out y);
                if (x != y)
                {
                    return x > y;
                }
            }

            return false;
        }
    }
}
