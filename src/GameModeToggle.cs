using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds a Toggle reference; its methods have no body.
/// </summary>
public class GameModeToggle : MonoBehaviour {

    public Toggle toggle;

	// Use this for initialization
	void Start () {
		
	}

    public void UpdateToggle()
    {
    }
}
