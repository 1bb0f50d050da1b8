/*
 * Component that only exposes an assignable color array and renderer.
 */
using UnityEngine;

public class FeverPickup : MonoBehaviour
{
    
    public Color[] feverColors;

    public Renderer rend;

}
