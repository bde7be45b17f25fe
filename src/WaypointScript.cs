/*
 * Reset collects transforms from GetComponentsInChildren, drops the first entry and stores the
 * rest as the loop Slotcar drives.
 */
using System;
using UnityEngine;

[Serializable]
public class WaypointScript : MonoBehaviour
{
	public Transform[] waypoints;
	
	public void Reset()
	{
		UnityScript.Lang.Array pointBuffer = new UnityScript.Lang.Array(new object[] { GetComponentsInChildren(typeof(Transform)) });
		pointBuffer.RemoveAt(0);
		waypoints = (Transform[])pointBuffer.ToBuiltin(typeof(Transform));
	}
	
}
