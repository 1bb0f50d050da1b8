using UnityEngine;

public class Decoration : MonoBehaviour
{
    public float min; // Minimum distance to other decorations
    public float max; // Maximum distance to other decoractions
    public float radius; // Distance to road
    public SphereCollider collider;
    /// <summary>
    /// Weight relative to other decorations; 1 is the baseline.
    /// </summary>
    [Tooltip("Frequency 1.0 is default, 2.0 means it will be twice as common.")]
    public float frequency = 1;
    [Tooltip("Crowdedness 0.0 is default, 1.0 means that all objects of the same kind will be located near each other.")]
    public float crowdedness;

    [HideInInspector]
    public float probabilityFrom;
    [HideInInspector]
    public float probabilityTo;

    // Use this for initialization
    void Start()
    {
        // Collider radius is taken from the road distance, not from min or max.
        collider.radius = radius;

    }

    // Update is called once per frame
    void Update()
    {
    }
}
