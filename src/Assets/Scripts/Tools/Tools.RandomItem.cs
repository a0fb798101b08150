using System.Collections.Generic;
using System.Linq;

namespace Assets.Scripts.Tools
{
    public static partial class Tools
    {
        /// <summary>
        /// One element picked at random; the default value when there is none.
        /// </summary>
        public static T GetRandomItem<T>(this IEnumerable<T> items)
        {
            T[] all = items as T[] ?? items.ToArray();
            return all.Length == 0 ? default(T) : all[UnityEngine.Random.Range(0, all.Length)];
        }
    }
}
