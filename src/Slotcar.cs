/*
 * Drives one car around a closed loop of waypoints taken from the scene's WaypointScript. Each
 * physics step eases the car's position and rotation toward a target that is offset sideways by
 * the lane. Fire1 at certain waypoints swaps lanes. Too sharp a turn at speed calls Break, which
 * hands the car to gravity physics until breakTime runs out; the car then climbs above the
 * previous waypoint, travels to it and drops onto it. Trigger contacts between cars pass speed
 * along through GotHit, GotPushed and boostAmount. The parameterless NextWaypoint also updates the
 * lap count, so every call to it matters.
 */
using System;
using UnityEngine;

[Serializable]
public class Slotcar : MonoBehaviour
{
	/// <summary>
	/// Static, so every car shares one lane spacing; a lane's sideways offset is trackWidth times
	/// carPosition.
	/// </summary>
	public static float trackWidth = 0.75f;
	
	private Transform[] waypoints;

	public float startSpeed = 0f;
	public float accelerationSpeed = 4.0f;
	public float pushSpeed = 2.0f;
	public float pushThreshold = 2f;
	public float maximumBoost = 4.0f;
	public float boostMultiplier = 0.5f;
	public float maxAcceleration = 4.0f;
	public float minimumSpeed = 0.0f;
	public float maximumSpeed = 14.0f;
	public float rotationSpeed = 40.0f;
	public float movePadding = 0.1f;
	public float breakForce = 12.0f;
	public float breakRotation = 20.0f;
	public float breakDistance = 4.0f;
	public float breakIncrement = 2.0f;
	public float breakResetSpeed = 0.0f;
	public float fixRaiseHeight = 3.0f;
	public float fixSpeed = 5.0f;
	/// <summary>
	/// Lane index: 0 drives on the waypoints themselves, and other values shift every target
	/// sideways.
	/// </summary>
	public int carPosition = 0;

	private float speed;
	private float realSpeed;
	private float moveSpeed;
	private float accel = 0;	
	private int currentWaypoint;
	private float breakTime = 0;
	private Transform tr;
	private bool isBroken = false;
	private bool isFixing = false;
	private float boostAmount = 0;
	private Slotcar pushCar;
	private float switchTime = 0;
	public float switchDelay = 2.0f;
	private Vector3 fixVector;
	private bool bChangedLane = false;
	private int lapCounter = 1;
	private int TotalLaps = 5;
	private bool bLapTrigger = true;
	
	public void Start()
	{
		gameObject.tag = "Slotcar";
		
		tr = transform;
		if (!rigidbody)
		{
			Debug.Log("Please assign a rigidbody to the player object");
		}
		else
		{
			collider.isTrigger = true;
			rigidbody.isKinematic = true;
			rigidbody.useGravity = false;
			rigidbody.freezeRotation = true;
			
			// Requires a WaypointScript in the scene; its waypoint objects are then hidden so only
			// the car is drawn.
			waypoints = (FindObjectOfType(typeof(WaypointScript)) as WaypointScript).waypoints;
			
			foreach (Transform point in waypoints)
				point.renderer.enabled = false;
			
			speed = startSpeed;
		}
	}
	
	public void FixedUpdate()
	{
		// Every waypoint query below goes through TargetPositionForWaypoint, so lane offsets apply
		// to steering, arrival checks and crash tests alike.
		// breakTime is not floored at zero; recovery only checks that it has dropped to zero or
		// below.
		breakTime = breakTime - Time.deltaTime;
		boostAmount = Mathf.Max(0.0f, boostAmount - Time.deltaTime);
		switchTime = Mathf.Max(0.0f, switchTime - Time.deltaTime);
		Quaternion targetRotation = Quaternion.LookRotation(TargetPositionForWaypoint(currentWaypoint) - tr.position);
		
		if (Input.GetButton( "Fire1" ) && !bChangedLane)
		{
			// Lane changes are accepted only at these waypoint indices, and bChangedLane latches
			// until Fire1 is released, so holding the button switches once. Lane 1 goes to 0 and
			// any other value goes up by one, so from 0 or 1 the car alternates between them.
			if (currentWaypoint == 13 || currentWaypoint == 36 || currentWaypoint == 64 || currentWaypoint == 78)
			{
				if (carPosition == 1)
					carPosition--;
				else
					carPosition++;
				
				bChangedLane = true;
				// Opens the window in which touching another car crashes this one.
				switchTime = switchDelay;
			}
		}
		if (Input.GetButtonUp("Fire1"))
			bChangedLane = false;
		
		if (! isBroken)
		{
			rigidbody.isKinematic = true;
			
			// accel climbs toward maxAcceleration while speed is positive, and decays only when no
			// car is pushing this one.
			if (speed > 0)
				accel = Mathf.Min(maxAcceleration, accel + Time.deltaTime * accelerationSpeed);
			else if (!pushCar)
				accel = Mathf.Max(0.0f, accel - Time.deltaTime);
			
			moveSpeed = CalculateMoveSpeed();
			realSpeed = CalculateRealSpeed();
			
			tr.rotation = Quaternion.Lerp(tr.rotation, targetRotation, Time.deltaTime * rotationSpeed);
			// The Lerp fraction is moveSpeed*dt, and moveSpeed carries a 4/distance factor, so
			// each step is about 4*realSpeed*dt long at any distance: realSpeed 2, dt 0.02 and
			// distance 1 give t 0.16 and a 0.16 step. Vector3.Lerp clamps t to 1, so a close
			// target is reached exactly.
			tr.position = Vector3.Lerp(tr.position, TargetPositionForWaypoint(currentWaypoint), (moveSpeed * Time.deltaTime));
			
		}
		else if(breakTime <= 0)
		{
			Vector3 newrot = tr.eulerAngles;
			newrot.z = 0;
			tr.eulerAngles = newrot;
			
			if(isFixing)
			{
				// First phase of recovery: climb straight up to fixVector's height, then move to
				// fixVector, ending within 0.1 of it.
				if(tr.position.y < fixVector.y)
				{
					tr.Translate(Vector3.up * fixSpeed * Time.deltaTime);
				}
				else
				{
					tr.LookAt(fixVector);
					tr.Translate(Vector3.forward * fixSpeed * Time.deltaTime);
					tr.LookAt(TargetPositionForWaypoint(currentWaypoint));
					if(Vector3.Distance(tr.position,fixVector) < 0.1f)
					{
						isFixing = false;
					}
				}
				// Reasserts the kinematic trigger setup that Break turned off.
				collider.isTrigger = true;
				rigidbody.isKinematic = true;
				rigidbody.useGravity = false;
				rigidbody.freezeRotation = true;
			}
			else
			{
				// Second phase: sink until level with the previous waypoint's target, then snap
				// onto it and resume driving.
				tr.Translate(-Vector3.up * fixSpeed * Time.deltaTime);
				if (tr.position.y <= (TargetPositionForWaypoint(PreviousWaypoint()).y))
				{
					tr.position = TargetPositionForWaypoint(PreviousWaypoint());
					isBroken = false;
					isFixing = false;
				}
			}
			
			newrot = tr.eulerAngles;
			newrot.x = 0;
			tr.eulerAngles = newrot;
		}
		
		// Reaching the target advances the waypoint and clears isBroken, whether or not the car
		// was broken.
		if (Vector3.Distance(tr.position, TargetPositionForWaypoint(currentWaypoint)) < movePadding)
		{
			currentWaypoint = NextWaypoint();
			isBroken = false;
		}
		
		
		Quaternion nextStart = Quaternion.LookRotation(TargetPositionForWaypoint(currentWaypoint) - TargetPositionForWaypoint(PreviousWaypoint()));
		Quaternion endCurrent = Quaternion.LookRotation(TargetPositionForWaypoint(NextWaypoint()) - TargetPositionForWaypoint(currentWaypoint));
		// difference is the turn angle at the current waypoint, between the incoming and the
		// outgoing segment.
		float difference = Quaternion.Angle(nextStart, endCurrent);
		Quaternion nextRotation = Quaternion.LookRotation(TargetPositionForWaypoint(NextWaypoint()) - TargetPositionForWaypoint(currentWaypoint));
		
		bool nearWaypoint = Vector3.Distance(tr.position, TargetPositionForWaypoint(currentWaypoint)) < breakDistance;
		bool realGreater = realSpeed > breakForce;
		bool rotGreater = difference > breakRotation;
		// Crashes when the car faces more than 175° away from the outgoing segment, or when the
		// turn exceeds breakRotation, realSpeed exceeds breakForce and the car is within
		// breakDistance. With the defaults, a 90° corner taken at realSpeed 13 inside 4 units
		// crashes; at 12 it does not, since the test is strict.
		if (!isBroken && ((Quaternion.Angle(tr.rotation, nextRotation) > 175) || (rotGreater && realGreater && nearWaypoint)))
			Break();
	}
	
	public void Break()
	{
		// Advancing first makes PreviousWaypoint the waypoint being approached at the crash; that
		// waypoint, raised by fixRaiseHeight, becomes the recovery point.
		currentWaypoint = NextWaypoint();
		isBroken = true;
		isFixing = true;
		breakTime = breakIncrement;
		fixVector = TargetPositionForWaypoint(PreviousWaypoint());
		fixVector.y = fixVector.y + fixRaiseHeight;
		collider.isTrigger = false;
		
		
		
		rigidbody.isKinematic = false;
		rigidbody.useGravity = true;
		rigidbody.freezeRotation = false;
		Vector3 tweakVector = rigidbody.transform.position - transform.position;
		rigidbody.AddForceAtPosition(tweakVector.normalized, transform.position);
		// realSpeed serves as the launch velocity before it is zeroed below.
		rigidbody.AddRelativeForce(Vector3.forward * realSpeed, ForceMode.VelocityChange);
		
		speed = breakResetSpeed;
		realSpeed = 0;
		accel = 0;
	}
	
	public Vector3 TargetPositionForWaypoint(int index)
	{
		if(carPosition == 0)
		{
			return waypoints[index].position;
		}
		// norm is horizontal (y is 0) because it is a cross product with up; it is perpendicular
		// to the segment toward the next waypoint.
		Vector3 norm = Vector3.Cross(waypoints[index].position - waypoints[NextWaypoint(index)].position,Vector3.up).normalized;
		Vector3 midpoint = (waypoints[index].position + waypoints[NextWaypoint(index)].position) * 0.5f;
		Vector3 offsetCross = midpoint - norm * (trackWidth * carPosition);
		// Undoing the midpoint shift in x and z leaves the waypoint moved sideways by
		// trackWidth*carPosition, with y set to the average height of the two waypoints. Example:
		// waypoint (0,0,0), next (0,0,2) and lane 1 give norm (1,0,0) and target (-0.75,0,0).
		offsetCross.x -= midpoint.x - waypoints[index].position.x;
		offsetCross.z -= midpoint.z - waypoints[index].position.z;
		return (offsetCross);		
	} 
	
	public int NextWaypoint()
	{
		int nextWaypoint = currentWaypoint + 1;
		if (nextWaypoint >= waypoints.Length)
			nextWaypoint = 0;
		
		// Returning 2 while the latch is clear adds a lap and sets the latch, and returning 3
		// clears it, so one pass adds one lap however often this runs. The latch starts set, so
		// the first pass at the start adds none.
		if (nextWaypoint == 2 && !bLapTrigger)
		{
			lapCounter++;
			bLapTrigger = true;		
		}
		
		if (nextWaypoint == 3)
		{
			bLapTrigger = false;
		}
		
		return nextWaypoint;
	}
	
	public int PreviousWaypoint()
	{
		int previousWaypoint = currentWaypoint - 1;
		if (previousWaypoint < 0)
			previousWaypoint = waypoints.Length - 1;
		
		return previousWaypoint;
	}
	
	/// <summary>
	/// Wraps at the array end like NextWaypoint() but leaves the lap count alone;
	/// TargetPositionForWaypoint relies on it.
	/// </summary>
	public int NextWaypoint(int index)
	{
		int nextWaypoint = index + 1;
		if (nextWaypoint >= waypoints.Length)
			nextWaypoint = 0;
		
		return nextWaypoint;
	}
	
	public int PreviousWaypoint(int index)
	{
		int previousWaypoint = index - 1;
		if (previousWaypoint < 0)
			previousWaypoint = waypoints.Length - 1;
		
		return previousWaypoint;
	}
	
	public void OnTriggerEnter(Collider col)
	{
		if(!col.gameObject.CompareTag("Slotcar"))
			return;
		
		Slotcar other_car = col.gameObject.GetComponent("Slotcar") as Slotcar;
		// Within switchDelay of its own lane change, a touch with another car crashes this one.
		if (switchTime > 0)
		{
			Break();
		}
		else
		{
			// Only the faster or equally fast car acts. A gap over pushThreshold is a hit that
			// boosts the other car, and a smaller gap makes this car the other's pusher. Either
			// way, this car's speed becomes the larger of pushSpeed and the other car's speed.
			float realSpeedDifference = CalculateRealSpeed() - other_car.CalculateRealSpeed();
			if (realSpeedDifference >= 0)
			{
				if (realSpeedDifference > pushThreshold)
					other_car.GotHit(this);
				else
					other_car.GotPushed(this);
				
				speed = Mathf.Max(pushSpeed, other_car.GetSpeed());
			}
		}
	}
	
	public void OnTriggerStay(Collider col)
	{
		if (pushCar)
		{
			Debug.Log("YESSS");
			// While pushed, the boost follows the pusher's speed lead, capped at maximumBoost,
			// plus 0.02, and accel is held at its maximum.
			boostAmount = Mathf.Min(maximumBoost, pushCar.GetSpeed() - speed) + 0.02f;
			accel = maxAcceleration;
			
		}
	}
	
	public void OnTriggerExit(Collider col)
	{
		if (!pushCar)
			return;
		
		// Only the pusher's own collider leaving ends the push.
		if (pushCar.collider == col)
			pushCar = null;
	}
	
	public void GotHit(Slotcar hitCar)
	{
		boostAmount = Mathf.Min(maximumBoost, hitCar.GetSpeed() - speed);
		
		// An accel near zero is raised to 1 so that speed counts in CalculateRealSpeed again.
		if (accel <= 0.1f)
			accel = 1;
	}
	
	public void GotPushed(Slotcar hitCar)
	{
		pushCar = hitCar;
	}
	
	public float CalculateRealSpeed()
	{
		// Example: speed 10, accel 2 of a maximum of 4, boost 1 and multiplier 0.5 give 5 + 0.5 =
		// 5.5.
		return speed * (accel / maxAcceleration) + boostAmount * boostMultiplier;
	}
	
	public float CalculateMoveSpeed()
	{
		// The CalculateRealSpeed value times 4 over the distance to the current target, which
		// keeps FixedUpdate's step length independent of that distance.
		return ((speed * (accel / maxAcceleration) + boostAmount * boostMultiplier) * (4/Vector3.Distance(tr.position,TargetPositionForWaypoint(currentWaypoint))));
	}
	
	public void AddSpeed(float newSpeed)
	{
		speed += newSpeed;
	}
	
	public void SetSpeed(float newSpeed)
	{
		// Clamped to the speed limits while the car is enabled, and forced to 0 while it is
		// disabled; AddSpeed skips the clamp.
		if(enabled)
			speed = Mathf.Clamp(newSpeed, minimumSpeed, maximumSpeed);
		else
			speed = 0;
	}
	
	public float GetSpeed()
	{
		return speed;
	}
	
	public int GetLap()
	{
		return lapCounter;
	}
	
	public void SetLap(int lap)
	{
		lapCounter = 1;
	}
	
	public int GetNoOfLaps()
	{
		return TotalLaps;
	}
}
