// The example does the engine's part for the scripts in src/: it builds the race scene or the two-player menu
// scene in code, runs 50 frames a second on the stand-in, reads the keys and shows the screen in the terminal.
using System;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;

public static class Example
{
	/// <summary>
	/// The car's starting point; Waypoint lays the track round it, so waypoint 0 lies 1 m ahead of
	/// it in x.
	/// </summary>
	public static readonly Vector3 start = new Vector3(0.3423048f, 0.08f, -2.88189f);

	/// <summary>
	/// Waypoints 2 m apart round a rectangle of 30 by 20 waypoints, waypoint 0 five waypoints into a long side.
	/// </summary>
	public static Vector3 Waypoint(int index)
	{
		Vector3[] sides = { new Vector3(2, 0, 0), new Vector3(0, 0, 2), new Vector3(-2, 0, 0), new Vector3(0, 0, -2) };
		int[] lengths = { 30, 20, 30, 20 };
		// The first corner, 4.5 gaps of 2 m (9 m) behind the start in x.
		Vector3 point = start - sides[0] * 4.5f;
		// Walks (index + 5) % 100 steps of 2 m from that corner, side by side. Index 0 gives 5
		// steps, so corner + (10, 0, 0), which is start + (1, 0, 0). Index 25 gives 30 steps, the
		// whole first side, so the first corner after the start. Index 95 gives 0 steps, the
		// corner itself. The sides add up to 100, so no side past the fourth is ever read.
		for (int side = 0, steps = (index + 5) % 100; steps > 0; steps -= lengths[side++])
			point = point + sides[side] * Math.Min(steps, lengths[side]);
		return point;
	}

	public static Slotcar Car(Vector3 position)
	{
		GameObject car = new GameObject("Car");
		car.AddComponent<Rigidbody>();
		car.AddComponent<Collider>().radius = 0.3f;
		car.AddComponent<Renderer>();
		car.transform.position = position;
		car.transform.LookAt(Waypoint(0));
		Slotcar slotcar = car.AddComponent<Slotcar>();
		car.AddComponent<SpeedControl>();
		return slotcar;
	}

	public static void Track()
	{
		GameObject track = new GameObject("Track");
		for (int index = 0; index < 100; index++)
		{
			GameObject point = new GameObject("Waypoint " + index);
			point.AddComponent<Renderer>();
			point.transform.position = Waypoint(index);
			// Children keep their creation order, and the track's waypoints are found in that
			// order.
			point.transform.parent = track.transform;
		}
		track.AddComponent<WaypointScript>().Reset();
	}

	public static Slotcar Race()
	{
		// Clearing first lets Race and TwoPlayer be called again, as the tests do.
		Engine.Clear();
		Slotcar car = Car(start);
		Track();
		new GameObject("Countdown").AddComponent<GUIText>().gameObject.AddComponent<StartRace>();
		SwitchCamera cameras = new GameObject("Cameras").AddComponent<SwitchCamera>();
		cameras.camera1 = Camera("Camera 1", new Vector3(20, 15, -25), true, car.transform);
		cameras.camera2 = Camera("Camera 2", new Vector3(-15, 4, 20), false, car.transform);
		return car;
	}

	static GameObject Camera(string name, Vector3 position, bool smooth, Transform target)
	{
		GameObject camera = new GameObject(name);
		camera.AddComponent<Camera>();
		camera.transform.position = position;
		SmoothLookAt look = camera.AddComponent<SmoothLookAt>();
		look.smooth = smooth;
		look.target = target;
		return camera;
	}

	public static void TwoPlayer()
	{
		Engine.Clear();
		new GameObject("Menu").AddComponent<TwoPlayerScript>();
	}

	public static void Main(string[] args)
	{
		if (args.Contains("2player"))
			TwoPlayer();
		else
			Race();
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		for (int frame = 1; ; frame++)
		{
			while (Console.KeyAvailable)
			{
				ConsoleKeyInfo key = Console.ReadKey(true);
				if (key.Key == ConsoleKey.Q)
					return;
				else if (key.Key == ConsoleKey.UpArrow || key.Key == ConsoleKey.DownArrow)
					Input.axes["Vertical"] = Mathf.Clamp(MathF.Round(Input.GetAxis("Vertical") + (key.Key == ConsoleKey.UpArrow ? 0.1f : -0.1f), 1), -1, 1);
				else if (key.Key == ConsoleKey.Spacebar && !Input.held.Remove("Fire1"))
					Input.held.Add("Fire1");
				else if (key.Key == ConsoleKey.Spacebar)
					Input.released.Add("Fire1");
				else if (key.Key == ConsoleKey.Enter)
					GUI.click = true;
				else
					Input.pressed.Add(key.KeyChar.ToString());
			}
			Engine.Frame();
			// Every fifth 20 ms frame, so ten times a second.
			if (frame % 5 == 0)
				Draw();
			// Sleeps until frame × 20 ms after the start, so a late frame shortens the next wait
			// instead of the delays adding up.
			Thread.Sleep(Math.Max(0, frame * 20 - (int)clock.ElapsedMilliseconds));
		}
	}

	static void Draw()
	{
		// ESC [H moves the cursor home, so each draw overwrites the one before.
		StringBuilder text = new StringBuilder("\x1b[H").AppendJoin("\n", Engine.screen).Append("\n\n");
		text.Append($"Throttle {Input.GetAxis("Vertical"):F1}   Fire1 {(Input.GetButton("Fire1") ? "held" : "up")}\n");
		foreach (GameObject gameObject in Engine.objects)
		{
			if (gameObject.camera && gameObject.camera.enabled)
				text.Append($"{gameObject.name} renders, rotation {gameObject.transform.eulerAngles}\n");
			if (gameObject.GetComponent("Renderer") is Renderer renderer && renderer.enabled)
				text.Append($"{gameObject.name} at {gameObject.transform.position}\n");
		}
		text.Append("\nLog:\n").AppendJoin("\n", Engine.log.TakeLast(5).Select(line => line.Split('\n')[0]));
		// Erasing to each line's end, and below the text, clears what a longer earlier draw left
		// behind.
		Console.Write(text.Replace("\n", "\x1b[K\n").Append("\x1b[J"));
	}
}
