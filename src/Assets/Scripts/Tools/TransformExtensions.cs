using UnityEngine;

namespace Assets.Scripts.Tools
{
    public static class TransformExtensions
    {
        /// <summary>
        /// Destroys the components of type T on the transform and all its children.
        /// </summary>
        public static void DestroyComponentRecursively<T>(this Transform transform) where T : Component
        {
            foreach (T component in transform.GetComponentsInChildren<T>(true))
                Object.Destroy(component);
        }
    }
}
