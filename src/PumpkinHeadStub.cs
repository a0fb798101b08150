/*
 * Empty marker component giving PumpkinHead's head prefab its type.
 */
using UnityEngine;

public class PumpkinHeadStub : MonoBehaviour
{
    public PumpkinHeadStub()
    {
    }
}
