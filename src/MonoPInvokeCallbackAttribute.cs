/*
 * Defines a marker attribute whose constructor takes a Type but keeps no state.
 */
using System;
using UnityEngine;

/// <summary>  
/// 在iOS平台下需要回调的静态方法前  
/// </summary>  
public sealed class MonoPInvokeCallbackAttribute : Attribute
{
	public MonoPInvokeCallbackAttribute(Type type)
	{
	}
}
