/*
 * Scrolls the main texture of one or two renderers downward, the second at half speed, to animate
 * a flowing surface.
 */
using UnityEngine;

public class StreamScript : MonoBehaviour {

    public Renderer rend1;
    public Renderer rend2;
    Material mat1;
    Material mat2;
    public Vector2 scale = Vector2.one;
    public float speed = 1;
    public Vector2 offset1;
	public Vector2 offset2;
	Vector2 move;
	// Use this for initialization
	void Start ()
    {

		if(rend1 == null)
		{
			// Disabling stops Update, which would otherwise use an unset mat1.
			this.enabled = false;
			return;
		}
		move = Vector2.down * 0.05f;
		mat1 = rend1.material;
		mat1.SetTextureScale("_MainTex", scale);

		if(rend2 != null)
		{
			mat2 = rend2.material;
			mat2.SetTextureScale("_MainTex", scale);
		}

    }

	public void Setup(float offsetY)
	{
		if(rend1 == null)
		{

			return;
		}

		// Only the y offsets change; x keeps its Inspector value.
		offset1.y = offsetY;
		offset2.y = offsetY;


		mat1 = rend1.material;
		mat1.SetTextureOffset("_MainTex", offset1);

		if(rend2 != null)
		{
			mat2 = rend2.material;
			mat2.SetTextureOffset("_MainTex", offset2);
		}
	}
	

    // Update is called once per frame
    void Update ()
    {
		// Scaling by deltaTime*60 makes move a per-frame step at 60 fps: at speed 1 offset1 falls
		// 3 units per second and offset2 1.5.
		offset1 += new Vector2(move.x, move.y) * speed * Time.deltaTime * 60;
		offset2 += new Vector2(move.x, move.y) * (speed * 0.5f) * Time.deltaTime * 60;
        mat1.SetTextureOffset("_MainTex", offset1);
		
		if(rend2 != null)
		{
			mat2.SetTextureOffset("_MainTex", offset2);
		}
    }
	
}
