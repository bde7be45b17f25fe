/*
 * Plays Example's race and two-player scenes frame by frame under xUnit. The tests set Input and
 * GUI.click directly and check the screen text, the log, positions and private Slotcar fields. All
 * tests share the static Engine, Input and Time state, so parallel runs are turned off and each
 * test first builds its scene, which clears that state.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The jobs of shared/JOBS.md, played on the example's scenes with the frames run here.
/// </summary>
public class GameTests
{
	static void Run(int frames)
	{
		for (int frame = 0; frame < frames; frame++)
			Engine.Frame();
	}

	/// <summary>
	/// The condition is checked before each frame, so nothing runs if it already holds. The limit
	/// of 5000 frames is 100 s of game time.
	/// </summary>
	static void RunUntil(Func<bool> done)
	{
		for (int frame = 0; !done(); frame++)
		{
			Assert.True(frame < 5000, "it never happened");
			Engine.Frame();
		}
	}

	/// <summary>
	/// GetField gives null for an unknown name, so a renamed field fails here with a
	/// NullReferenceException.
	/// </summary>
	static object Field(object owner, string name) => owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	static int Heading(Slotcar car) => (int)Field(car, "currentWaypoint");
	/// <summary>
	/// Returns the text after the label on the first screen line that starts with it; First throws
	/// if there is no such line.
	/// </summary>
	static string Shown(string label) => Engine.screen.First(line => line.StartsWith(label)).Substring(label.Length);
	static GameObject Named(string name) => Engine.objects.Find(gameObject => gameObject.name == name);

	/// <summary>
	/// The throttle is set before the countdown ends, and the helper waits until the log shows the
	/// start.
	/// </summary>
	static Slotcar Started(float throttle)
	{
		Slotcar car = Example.Race();
		Input.axes["Vertical"] = throttle;
		RunUntil(() => Engine.log.Contains("Race Started!"));
		return car;
	}

	[Fact]
	public void CountdownHoldsTheCarThenStartsTheRace()
	{
		Slotcar car = Example.Race();
		Input.axes["Vertical"] = 1;
		Engine.Frame();
		string[] words = { "Get Ready", "Set", "Go" };
		for (int step = 0; step < 3; step++)
		{
			Assert.Contains(words[step], Engine.screen);
			Assert.False(car.enabled);
			Assert.Equal(0, car.GetSpeed());
			RunUntil(() => !Engine.screen.Contains(words[step]));
			// Each word lasts 0.75 s: the third is gone at 2.25 s, checked within 0.05 s, which is
			// about two frames.
			Assert.Equal(0.75 * (step + 1), Time.time, 0.05);
		}
		Assert.Equal(new[] { "Race Started!" }, Engine.log);
		Assert.True(car.enabled);
		Assert.Equal(Example.start, car.transform.position);
	}

	[Fact]
	public void ThrottleSetsTheSpeedAndTheCarFollowsTheWaypoints()
	{
		Slotcar car = Started(-1);
		Run(2);
		Assert.Equal(0, car.GetSpeed());
		Input.axes["Vertical"] = 0.5f;
		Run(10);
		float early = car.CalculateRealSpeed();
		// SpeedControl sets throttle × maximumSpeed, so 7 at 0.5 means a maximumSpeed of 14. The
		// HUD shows the speed times ten.
		Assert.Equal(7, car.GetSpeed());
		Assert.Contains("Speed: 70", Engine.screen);
		for (int waypoint = 0; waypoint < 30; waypoint++)
		{
			// The heading rises one waypoint at a time, and at each rise the car is within
			// movePadding of the waypoint it just reached.
			RunUntil(() => Heading(car) != waypoint);
			Assert.Equal(waypoint + 1, Heading(car));
			Assert.True(Vector3.Distance(Example.Waypoint(waypoint), car.transform.position) < car.movePadding);
		}
		Assert.True(car.CalculateRealSpeed() > early);
	}

	[Fact]
	public void Fire1ChangesLaneOncePerPressAndOnlyAtItsFourWaypoints()
	{
		Slotcar car = Started(0.5f);
		Input.held.Add("Fire1");
		RunUntil(() => car.carPosition == 1);
		Assert.Equal(13, Heading(car));
		RunUntil(() => Heading(car) == 21);
		Assert.Equal(Slotcar.trackWidth, Vector3.Distance(Example.Waypoint(20), car.transform.position), car.movePadding);
		// Fire1 has been held the whole time, yet the car is still in lane 1: one change per
		// press.
		RunUntil(() => Heading(car) == 40);
		Assert.Equal(1, car.carPosition);
		// Fire1 is released for one frame and then pressed again; the next change comes at
		// waypoint 64.
		Input.held.Clear();
		Input.released.Add("Fire1");
		Engine.Frame();
		Input.held.Add("Fire1");
		RunUntil(() => car.carPosition == 0);
		Assert.Equal(64, Heading(car));
	}

	[Fact]
	public void CrashAtACornerThenRecoveryOntoItsWaypoint()
	{
		Slotcar car = Started(1);
		RunUntil(() => !car.rigidbody.isKinematic);
		// Waypoint 25 is (25 + 5) % 100 = 30 steps, the end of the first side. At full throttle
		// the car leaves the track at that corner.
		Assert.Equal(26, Heading(car));
		Assert.True(car.rigidbody.useGravity);
		Assert.Equal(0, car.CalculateRealSpeed());
		float crash = Time.time;
		// Recovery first lifts the car fixRaiseHeight above the corner waypoint, no sooner than
		// breakIncrement after the crash, and then lowers it onto that waypoint.
		RunUntil(() => Vector3.Distance(Example.Waypoint(25) + Vector3.up * car.fixRaiseHeight, car.transform.position) < 0.1f);
		Assert.True(Time.time - crash > car.breakIncrement);
		RunUntil(() => Vector3.Distance(Example.Waypoint(25), car.transform.position) < 0.001f);
		RunUntil(() => Heading(car) == 27);
		Assert.True(car.rigidbody.isKinematic);
	}

	static Slotcar[] TwoCars(Vector3 first, Vector3 second)
	{
		Engine.Clear();
		Slotcar[] cars = { Example.Car(first), Example.Car(second) };
		Example.Track();
		Input.axes["Vertical"] = 1;
		Engine.Frame();
		return cars;
	}

	[Fact]
	public void TouchingCarsCrashAfterALaneChangeElseTheFasterHitsOrPushes()
	{
		// The second car sits trackWidth to the side and already counts as lane 1, so the first
		// car's lane change runs into it.
		Slotcar[] cars = TwoCars(Example.start, Example.start + new Vector3(0, 0, Slotcar.trackWidth));
		cars[1].carPosition = 1;
		Input.held.Add("Fire1");
		RunUntil(() => !cars[0].rigidbody.isKinematic);
		Assert.Equal(13, Heading(cars[0]) - 1);
		Assert.False(cars[1].rigidbody.isKinematic);

		foreach (float fast in new[] { 6f, 4f })
		{
			// Both cars are in the same lane, with the first one 8 m behind; the loop waits until
			// its speed reads the leader's 3.
			cars = TwoCars(Example.start - new Vector3(8, 0, 0), Example.start);
			cars[0].maximumSpeed = fast;
			cars[1].maximumSpeed = 3;
			RunUntil(() => cars[0].GetSpeed() == 3);
			Assert.True(cars[0].rigidbody.isKinematic);
			// At 6 against 3 the leader gets a boost of 3. At 4 against 3 it is pushed instead: it
			// boosts while pushCar names the follower, until pushCar clears.
			if (fast == 6)
				Assert.Equal(3f, Field(cars[1], "boostAmount"));
			else
			{
				Assert.Same(cars[0], Field(cars[1], "pushCar"));
				Engine.Frame();
				Assert.True((float)Field(cars[1], "boostAmount") > 0);
				RunUntil(() => Field(cars[1], "pushCar") == null);
			}
		}
	}

	[Fact]
	public void NoCrashBelowBreakForce()
	{
		// At 0.85 × 14 = 11.9 the car must get round a whole lap without a crash.
		Slotcar car = Started(0.85f);
		RunUntil(() => !car.rigidbody.isKinematic || car.GetLap() == 2);
		Assert.True(car.rigidbody.isKinematic);
	}

	[Fact]
	public void EachPassOfTheStartCountsALapOnTheHud()
	{
		Slotcar car = Started(0.75f);
		Engine.Frame();
		// At 0.75 × 14 the speed is 10.5, shown as 105, and all the times start at zero.
		Assert.Equal(new[] { "Lap: 1/5", "Position: 1", "Lap Time:   0m 0.0s", "Best Time:  0m 0.0s", "Total Time: 0m 0.0s", "Speed: 105" }, Engine.screen);
		RunUntil(() => car.GetLap() == 2);
		Assert.Equal("Lap: 2/5", Engine.screen[0]);
		Assert.Equal(Shown("Lap Time:   "), Shown("Best Time:  "));
		Assert.NotEqual("0m 0.0s", Shown("Best Time:  "));
		Assert.NotEqual("0m 0.0s", Shown("Total Time: "));
	}

	[Fact]
	public void BestLapIsTheFastest()
	{
		Slotcar car = Started(0.5f);
		RunUntil(() => car.GetLap() == 2);
		string slow = Shown("Lap Time:   ");
		// A faster second lap becomes the best time, and the slower third lap does not replace it.
		Input.axes["Vertical"] = 0.75f;
		RunUntil(() => car.GetLap() == 3);
		string fast = Shown("Lap Time:   ");
		Assert.NotEqual(slow, fast);
		Assert.Equal(fast, Shown("Best Time:  "));
		Input.axes["Vertical"] = 0.5f;
		RunUntil(() => car.GetLap() == 4);
		Assert.Equal(fast, Shown("Best Time:  "));
	}

	[Fact]
	public void AfterLapFiveTheRaceStopsAndRestarts()
	{
		Slotcar car = Started(0.75f);
		// Lap 6 means five laps are done; 50 more frames (1 s) show the car stopped and the total
		// time frozen.
		RunUntil(() => car.GetLap() == 6);
		string total = Shown("Total Time: ");
		Run(50);
		Assert.False(car.enabled);
		Assert.Equal(0, car.GetSpeed());
		Assert.Equal(total, Shown("Total Time: "));
		Assert.Contains("Lap: 5/5", Engine.screen);
		Assert.Contains("[Click here to Restart Race]", Engine.screen);
		// The click is taken by the restart button in the next OnGUI.
		GUI.click = true;
		Run(2);
		Assert.Equal(1, car.GetLap());
		Assert.Equal(Example.start, car.transform.position);
		Assert.Contains("Total Time: 0m 0.0s", Engine.screen);
		Assert.Contains("Get Ready", Engine.screen);
		RunUntil(() => car.enabled);
	}

	[Fact]
	public void KeysOneAndTwoSwitchTheCamera()
	{
		Example.Race();
		Camera first = Named("Camera 1").camera, second = Named("Camera 2").camera;
		Engine.Frame();
		Assert.True(first.enabled && !second.enabled);
		Input.pressed.Add("2");
		Engine.Frame();
		Assert.True(!first.enabled && second.enabled);
		Input.pressed.Add("1");
		Engine.Frame();
		Assert.True(first.enabled && !second.enabled);
	}

	[Fact]
	public void CamerasTurnTowardTheCarEasedWhenSmooth()
	{
		Slotcar car = Example.Race();
		Transform smooth = Named("Camera 1").transform, sharp = Named("Camera 2").transform;
		Func<Transform, float> off = camera => Quaternion.Angle(camera.rotation, Quaternion.LookRotation(car.transform.position - camera.position));
		float before = off(smooth);
		Engine.Frame();
		// The sharp camera aims at the car in one frame. The smooth one gets at least 1 degree
		// closer but not all the way, and is on target within 100 frames.
		Assert.Equal(0, off(sharp), 0.1);
		Assert.InRange(off(smooth), 1, before - 1);
		Run(100);
		Assert.Equal(0, off(smooth), 0.1);
	}

	[Fact]
	public void WaypointsAreTheTracksChildrenInOrderAndHideAtTheStart()
	{
		Example.Race();
		Transform[] waypoints = (Named("Track").GetComponent("WaypointScript") as WaypointScript).waypoints;
		Assert.Equal(Enumerable.Range(0, 100).Select(index => "Waypoint " + index), waypoints.Select(point => point.gameObject.name));
		Engine.Frame();
		Assert.All(waypoints, point => Assert.False(point.renderer.enabled));
	}

	[Fact]
	public void TwoPlayerMenuButtonAsksForLevelTwo()
	{
		Example.TwoPlayer();
		Engine.Frame();
		Assert.EndsWith("2 Player Menu", Engine.screen[0]);
		Assert.Equal(new[] { "This feature is still in\ndevelopment.", "[Back to Offline Racing Menu]" }, Engine.screen.Skip(1));
		GUI.click = true;
		Engine.Frame();
		Assert.Equal(new[] { "LoadLevel 2" }, Engine.log);
	}

	[Fact]
	public void CarWithoutRigidbodyAsksForOne()
	{
		Engine.Clear();
		new GameObject("Car").AddComponent<Slotcar>();
		Engine.Frame();
		Assert.Equal("Please assign a rigidbody to the player object", Engine.log[0]);
	}
}
