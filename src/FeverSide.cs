/*
 * Colours chosen material slots of a renderer as fever tiles: a coroutine cycles unlit slots
 * through feverColors each frame while lit slots glow steadily, and HighlightSection lights slots
 * from a 0 to 1 progress, filling gaps behind it.
 */
using System.Collections.Generic;
using UnityEngine;

public class FeverSide : MonoBehaviour
{
	public Color[] feverColors;
	public Renderer rend;
	public List<int> indexes;
	public List<int> litSections;
	private float tail = 9;
	private float lightest = 0.75f;
	private float darkest = 1;
	private float speed = 10;
	private Color sideColor;
	

	public int offset;
	public int colorOffset;

	void Start()
	{
		litSections = new List<int>();

		// The coroutine's first pass runs at once, so the loop below overrides it with the side
		// colour for this frame.
		StartCoroutine("FeverColor_CR");
		sideColor = ColorManager.instance.currentColorTheme.sideColor;

		for (int i = 0; i < indexes.Count; i++) {

			Material m = rend.materials[indexes[i]];
			m.SetColor("_EmissionColor", sideColor * 0);
			m.SetColor("_Color", sideColor);

		}
	}

	public void Reset()
	{
		litSections = new List<int>();
	}
	
	System.Collections.IEnumerator FeverColor_CR()
	{
		while(true)
		{
			// At speed 10 the cycle shifts one colour every 0.1 s.
			int t  = (Mathf.RoundToInt(Time.time * speed) + feverColors.Length) % feverColors.Length;




			for (int i = 0; i < indexes.Count; i++)
			{
				Material m = rend.materials[indexes[i]];
		
				if(litSections.Contains(i))
				{	
					Color c = feverColors[(i + colorOffset + feverColors.Length) % feverColors.Length];
					m.SetColor("_Color", Color.black);
					m.SetColor("_EmissionColor", c * 0.25f);
				} 
				else
				{
					Color c = feverColors[(i + colorOffset + feverColors.Length - t) % feverColors.Length];
					m.SetColor("_Color", Color.black);
					m.SetColor("_EmissionColor", c);
				}
			}

			yield return new WaitForEndOfFrame ();
		}	
	}

	public int HighlightSection(float duckProgress, bool fillUp)
	{
		int addedTiles = 0;

		// Progress 0.55 over 10 slots gives tile 5.
		int tileToLight = Mathf.FloorToInt(duckProgress * indexes.Count);

		if(litSections.Contains(tileToLight))
		{
			return addedTiles;
		}

		// With tiles 0 to 2 lit, tile 5 also adds 3 and 4 and returns 3; fillUp instead fills from
		// tile 0.
		if(litSections.Count > 0 || fillUp)
		{
			int fillIndex = 0;
			if(!fillUp)
			{
				fillIndex = litSections[litSections.Count - 1];
				fillIndex++;
			}
		


			
			while(fillIndex < tileToLight)
			{
				if(!litSections.Contains(fillIndex))
				{
					litSections.Add(fillIndex);
					addedTiles++;
				}

				fillIndex++;
			}
		}
			
		litSections.Add(tileToLight);
		addedTiles++;
		StopCoroutine("FeverColor_CR");
		// Restarting repaints at once with the new lit set.
		StartCoroutine("FeverColor_CR");
		return addedTiles;

	}
}
