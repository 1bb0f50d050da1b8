/*
 * Turns UI pointer down and up callbacks into button states that anything can read through static
 * properties, with one copy advanced by Update and another by FixedUpdate. A press sets down,
 * which the next tick of that loop turns into pressed. A release sets up, which the next tick
 * turns into normal. Subscribers to OnMouseButtonEvent are told at the moment of the press or
 * release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseManager : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public static MouseManager instance;
	public delegate void MouseButtonEvent (bool pressed);
	public static MouseButtonEvent OnMouseButtonEvent;
	public enum MouseState
	{
		normal,
		down,
		pressed,
		up
	};
	/// <summary>
	/// Advanced separately in FixedUpdate, so physics code still sees each down and up even though
	/// frames and fixed steps run at different rates.
	/// </summary>
	public static MouseState fixedState;
	public static MouseState state;

	public static bool mouseButton
	{
		get
		{
			// Down counts as held, so this is true on the press frame too.
			return state == MouseState.pressed || state == MouseState.down;
		}
	}

	public static bool mouseButtonDown
	{
		get
		{
			return state == MouseState.down;
		}
	}

	public static bool mouseButtonUp
	{
		get
		{
			return state == MouseState.up;
		}
	}

	public static bool fixedMouseButton
	{
		get
		{
			return fixedState == MouseState.pressed || fixedState == MouseState.down;
		}
	}

	public static bool fixedMouseButtonDown
	{
		get
		{
			return fixedState == MouseState.down;
		}
	}

	public static bool fixedMouseButtonUp
	{
		get
		{
			return fixedState == MouseState.up;
		}
	}

	void Awake()
	{
		instance = this;
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		fixedState = MouseState.down;
		state = MouseState.down;
		// Runs before any Update, so subscribers hear of the press immediately.
		if (OnMouseButtonEvent != null)
		{
			OnMouseButtonEvent (true);
		}
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		fixedState = MouseState.up;
		state = MouseState.up;
		if (OnMouseButtonEvent != null)
		{
			OnMouseButtonEvent (false);
		}
	}

	void Update()
	{
		if (state == MouseState.down)
		{
			state = MouseState.pressed;
		}
		if (state == MouseState.up)
		{
			state = MouseState.normal;
		}
	}

	void FixedUpdate()
	{
		if (fixedState == MouseState.down)
		{
			fixedState = MouseState.pressed;
		}
		if (fixedState == MouseState.up)
		{
			fixedState = MouseState.normal;
		}
	}
}
