using System;
using UnityEngine;

[Serializable]
public class SpeedControl : MonoBehaviour
{
	private Slotcar slotcar;
	
	public void Start()
	{
		slotcar = gameObject.GetComponent("Slotcar") as Slotcar;
	}
	
	public void FixedUpdate()
	{
		// The throttle sets the speed every step; a disabled car is held at zero by SetSpeed.
		slotcar.SetSpeed(Input.GetAxis("Vertical") * slotcar.maximumSpeed);
	}
}
