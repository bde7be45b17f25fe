/*
 * Each LateUpdate turns this object toward target, either slerping by damping times frame time or
 * snapping with LookAt; with no target it stays still, and Start freezes any rigidbody rotation.
 */
using System;
using UnityEngine;

[AddComponentMenu("Camera-Control/Smooth Look At")]
[Serializable]
public class SmoothLookAt : MonoBehaviour
{
	
	public Transform target;
	public float damping = 6.0f;
	public bool smooth = true;
	
	public void LateUpdate()
	{
		if (target)
		{
			if (smooth)
			{
				Quaternion targetRotation = Quaternion.LookRotation(target.position - transform.position);
				transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * damping);
			}
			else
			{
				transform.LookAt(target);
			}
		}
	}
	
	public void Start()
	{
		if (rigidbody)
			rigidbody.freezeRotation = true;
	}
	
}
