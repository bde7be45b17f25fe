/*
 * Draws a centred 180 by 180 placeholder menu whose button loads the scene at build index 2; each
 * BeginGroup call here is closed by EndGroup.
 */
using System;
using UnityEngine;

[Serializable]
public class TwoPlayerScript : MonoBehaviour {
	
	private int rectHeight = 180;
	private int rectWidth = 180;
	
	public void OnGUI () {
		GUI.BeginGroup (new Rect(Screen.width / 2 - rectWidth / 2, Screen.height / 2 - rectHeight / 2, rectWidth, rectHeight));
		
		GUI.Box (new Rect(0, 0, rectWidth, rectHeight), "vSR - 2 Player Menu");
		GUI.Label(new Rect(10, 20, 160, 40), "This feature is still in\ndevelopment.");
	
		if (GUI.Button(new Rect(5, 150, 170, 25), "Back to Offline Racing Menu"))
			Application.LoadLevel(2);
			
		GUI.EndGroup();
		
	}

}
