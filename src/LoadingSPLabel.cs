/*
 * Keeps the first instance in Instance and clears it when that instance is destroyed.
 */
using UnityEngine;

public class LoadingSPLabel : MonoBehaviour
{
    void Awake()
    {
        if (Instance == null)
            Instance = this;
    }

    public static LoadingSPLabel Instance;

    void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
}
