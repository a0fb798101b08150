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
            T[] array = items as T[] ?? items.ToArray();
            return array.Length == 0 ? default(T) : array[UnityEngine.Random.Range(0, array.Length)];
        }
    }
}
