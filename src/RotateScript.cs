using UnityEngine;


public class RotateScript : MonoBehaviour {
    

    public float speed = 90f;

    public Vector3 axis = Vector3.up;



    void Start()
    {
        
    }

    // Update is called once per frame
    void Update() {
        // Scaled by frame time, so speed is degrees per second: 90 gives a quarter turn each
        // second.
        transform.Rotate (axis * Time.deltaTime * speed);
    }
}
