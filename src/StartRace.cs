/*
 * Runs the race clock and HUD for the first Slotcar found in the scene. Start disables the car,
 * and Countdown shows three messages on guiText before it records the start times and enables the
 * car. While the car is enabled, FixedUpdate updates the total and lap times, keeps a best lap
 * each time the lap count rises, and disables the car once its lap reaches GetNoOfLaps()+1. OnGUI
 * draws the HUD; its restart button resets the counters and sets bRestartRace, so the next OnGUI
 * call starts the countdown again.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable]
public class StartRace : MonoBehaviour
{
	private Slotcar slotcar;
	/// <summary>
	/// Last lap time in minutes, seconds and tenths.
	/// </summary>
	private int mins = 0, secs = 0, tenths = 0;
	/// <summary>
	/// The best lap starts at 100 in every field, so the first completed lap always beats it.
	/// </summary>
	private int bmins = 100, bsecs = 100, btenths = 100;
	/// <summary>
	/// Total race time, split the same way as the lap time.
	/// </summary>
	private int tmins = 0, tsecs = 0, ttenths = 0;
	private float startTime, lapstartTime, playTime;
	private float lapTime = 0, lastTime = 0;
	private int currentLap, lastLap = 1;
	private bool bRestartRace = false;
	

	public IEnumerator Countdown()
	{
		guiText.text = "Get Ready";
		yield return new WaitForSeconds(0.75f);
		guiText.text = "Set";
		yield return new WaitForSeconds(0.75f);
		guiText.text = "Go";
		yield return new WaitForSeconds(0.75f);
		guiText.text = "";
		Debug.Log("Race Started!");
		startTime = Time.time;
		lapstartTime = startTime;
		currentLap = slotcar.GetLap();
		slotcar.enabled = true;
	}
	
	public void Start()
	{
		slotcar = FindObjectOfType(typeof(Slotcar)) as Slotcar;
		slotcar.enabled = true;
		slotcar.enabled = false;
		StartCoroutine(Countdown());
	}
	public void FixedUpdate() {
		if(slotcar.enabled) {
			currentLap = slotcar.GetLap();
			// Timing freezes once the lap count passes the final lap.
			if(currentLap != slotcar.GetNoOfLaps()+1)
				playTime = Time.time - startTime;
			
			tmins = (int)(playTime/60);
			tsecs = (int)(playTime%60);
			// Tenths of a second, e.g. playTime 83.47 gives 834.7%10 = 4.
			ttenths = (int)(playTime*10%10);
			
			if(currentLap != slotcar.GetNoOfLaps()+1)
				lapTime = Time.time - lapstartTime;
			
			// Built from lastTime, the previous step's lap time, so on the step the lap count
			// rises it still holds the finished lap's time.
			mins = (int)(lastTime/60);
			secs = (int)(lastTime%60);
			tenths = (int)(lastTime*10%10);
			
			if(currentLap > lastLap) {
				lapstartTime = Time.time;
				// Compares minutes first, then seconds, then tenths.
				if(mins < bmins || (mins == bmins && (secs < bsecs || (secs == bsecs && tenths < btenths)))) {
					bmins = mins;
					bsecs = secs;
					btenths = tenths;
				}
			}
			
			lastLap = currentLap;
			lastTime = lapTime;
			
			if(currentLap == slotcar.GetNoOfLaps()+1)
				slotcar.enabled = false;
			
		}

	}
	
	public void OnGUI() {
	
		GUI.Box(new Rect (Screen.width-125, 5, 135, 25), "");
		if(currentLap == slotcar.GetNoOfLaps()+1)
		{
			// After the finish the counter shows the final lap, e.g. 5/5.
			GUI.Label(new Rect (Screen.width-120, 7, 135, 25), "Lap: "+(currentLap-1)+"/"+(currentLap-1));
		}
		else
			GUI.Label(new Rect (Screen.width-120, 7, 135, 25), "Lap: "+currentLap+"/"+slotcar.GetNoOfLaps());
		
		GUI.Box(new Rect (Screen.width-125, 35, 135, 25), "");
		GUI.Label(new Rect (Screen.width-120, 37, 135, 25), "Position: 1");
		
		GUI.Box(new Rect (Screen.width-125, 65, 135, 55), "");
		GUI.Label(new Rect (Screen.width-120, 67, 135, 25), "Lap Time:   "+mins+"m "+secs+"."+tenths+"s");
		// Until a lap is done, the best time shows zeros instead of the 100 starting values.
		if(currentLap <= 1)
			GUI.Label(new Rect (Screen.width-120, 82, 135, 25), "Best Time:  0m 0.0s");
		else
			GUI.Label(new Rect (Screen.width-120, 82, 135, 25), "Best Time:  "+bmins+"m "+bsecs+"."+btenths+"s");
		GUI.Label(new Rect (Screen.width-120, 97, 135, 25), "Total Time: "+tmins+"m "+tsecs+"."+ttenths+"s");
		
		GUI.Box(new Rect (Screen.width-125, Screen.height-30, 135, 25), ""); //This is the speedometer
		// The speed is cut to two decimals and multiplied by ten, e.g. 3.456 shows as 34.5.
		GUI.Label(new Rect (Screen.width-120, Screen.height-28, 135, 25), "Speed: "+(Mathf.Floor(slotcar.GetSpeed() * 100)/100 * 10));
		
		if(!bRestartRace) {
			if(currentLap == slotcar.GetNoOfLaps()+1)
				if(GUI.Button(new Rect(Screen.width / 2 - 100, Screen.height / 2 - 20, 200, 40), "Click here to Restart Race"))
				{
					slotcar.SetLap(1);
					currentLap = slotcar.GetLap();
					mins = 0;
					secs = 0;
					tenths = 0;
					bmins = 100;
					bsecs = 100;
					btenths = 100;
					tmins = 0;
					tsecs = 0;
					ttenths = 0;
					bRestartRace = true;
					slotcar.transform.position = new Vector3(0.3423048f, 0.08f, -2.88189f);
				}
			
		} else
		{
			// The countdown enables the car again and resets the start times.
			StartCoroutine(Countdown());
			bRestartRace = false;
		}
	
	}
	
}
