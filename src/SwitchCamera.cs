/*
 * Keys 1 and 2 enable camera1 or camera2 and disable the other one; camera1 starts active.
 */
using System;
using UnityEngine;

[Serializable]
public class SwitchCamera : MonoBehaviour
{
	
	public GameObject camera1;
	public GameObject camera2;
		
	public void Start()
	{
		camera1.camera.enabled = true;
		camera2.camera.enabled = false;
	}
	
	public void Update()
	{
		if (Input.GetKeyDown("2"))
		{
			camera1.camera.enabled = false;
			camera2.camera.enabled = true;
		}
		if (Input.GetKeyDown("1"))
		{
			camera1.camera.enabled = true;
			camera2.camera.enabled = false;
		}
	}
	
}
