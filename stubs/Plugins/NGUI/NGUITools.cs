// Stand-in for NGUI's NGUITools: the helpers the game calls.
using System.Linq;
using UnityEngine;

public static class NGUITools
{
    // A copy of prefab placed under parent (or at the top when parent is null) at its origin.
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        var go = (GameObject)Object.Instantiate(prefab);
        if (go != null && parent != null)
        {
            var t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
        }
        return go;
    }

    // The enabled components of type T on active objects in the scene.
    public static T[] FindActive<T>() where T : Component
    {
        return Object.FindObjectsOfType<T>().Where(c => c.gameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled)).ToArray();
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        for (var t = go.transform; t != null; t = t.parent)
        {
            var comp = t.GetComponent<T>();
            if (comp != null) return comp;
        }
        return null;
    }

    // Both ends included, as in NGUI.
    public static int RandomRange(int min, int max)
    {
        return min == max ? min : Random.Range(min, max + 1);
    }
}
