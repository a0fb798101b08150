// MENU's stand-in copy to compile the menu before the GAME area merges: take GAME's PlayerInput.cs on that merge.
using System;
using UnityEngine;

public class PlayerInput : MonoBehaviour
{
    public static PlayerInput Instance { get; private set; }

    public event Action EscapePressed;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && EscapePressed != null)
            EscapePressed();
    }
}
