/*
 * Routes every log, warning, error and exception call to UnityEngine.Debug through one static
 * switch. While bDebug is false, every overload returns without logging. The switch starts true,
 * and SetDebug changes it for all later calls from anywhere in the program.
 */
using UnityEngine;


public class Logger
{
	public static bool bDebug = true;

	public static void SetDebug(bool bValue)
	{
		bDebug = bValue;
	}

	public static void Log(string info)
	{
		if (bDebug)
		{
			Debug.Log(info);
		}
	}

	public static void Log(string info, Object obj)
	{
		if (bDebug)
		{
			Debug.Log(info, obj);
		}
	}

	public static void LogWarning(string info, Object obj)
	{
		if (bDebug)
		{
			Debug.LogWarning(info, obj);
		}
	}

	public static void LogWarning(string info)
	{
		if (bDebug)
		{
			Debug.LogWarning(info);
		}
	}

	public static void LogError(string info)
	{
		if (bDebug)
		{
			Debug.LogError(info);
		}
	}

	public static void LogError(string info, Object obj)
	{
		if (bDebug)
		{
			Debug.LogError(info, obj);
		}
	}

	public static void LogException(System.Exception info)
	{
		if (bDebug)
		{
			Debug.LogException(info);
		}
	}

	public static void LogException(System.Exception info, Object obj)
	{
		if (bDebug)
		{
			Debug.LogException(info, obj);
		}
	}
}
