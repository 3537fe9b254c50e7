/*
 * Drives a navmesh animal through a string-named state. DoAction picks roam, patrol, go home,
 * follow, alert, flee, haul, stay, die or revive, and most of these route to NavigateTo, which
 * snaps a point to the navmesh, sets a path and stores in onArrival what to do on reaching it.
 * StaggeredUpdate polls at random short intervals to detect arrival, set the Walk and Run animator
 * flags and agent speed, keep followers at their offset, and send the animal home when its work or
 * follow ends. OnArrival then switches the agent off and starts a roam or alert coroutine, kept in
 * currentCoroutine so that the next DoAction can stop it. Start fixes the home position, restores
 * saved state through Load when a game is loading, and starts the loops; Save and Load share key
 * suffixes under one prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AI;

public class AnimalManager : MonoBehaviour 
{
	public string animalName;
	public string animalType;
	public Transform animalOwner;
	public float runSpeed = 3.5f;
	public int roamRange = 3;
	public bool dead;
	public bool avoidHumans;
	/// <summary>
	/// While this stays empty, Start does not try to load saved state for the animal.
	/// </summary>
	public string uniqueID = string.Empty;
	private Building homeBuilding;
	/// <summary>
	/// Replaced in Awake by the agent's own speed; StaggeredUpdate writes either this or runSpeed
	/// back to the agent on every poll.
	/// </summary>
	private float walkSpeed = 1;
	private bool running = false;
	/// <summary>
	/// Holds the last RoamActions or StopAlert coroutine so that DoAction can stop it before
	/// switching state.
	/// </summary>
	private Coroutine currentCoroutine;
	private Vector3 roamPosition, homePosition, destination;
	/// <summary>
	/// Random offset of up to 2.5 units on x and z, added to the follow target's position so that
	/// several followers spread out.
	/// </summary>
	public Vector3 followVariance;
	public Transform followTarget;
	private Animator anim;
	private NavMeshAgent nav;
	/// <summary>
	/// Holds "Roam", "Alert" or empty. OnArrival acts on it and then clears it, and Load replays a
	/// saved value as an action name.
	/// </summary>
	public string onArrival;
	public float speed;
	public bool working;
	public bool pushingMill;
	/// <summary>
	/// Stays -1 until SetColour picks an index. It is saved, so a reloaded animal keeps the same
	/// material.
	/// </summary>
	private int selectedColour = -1;
	public List <Material> colours = new List <Material> ();
	private List <SkinnedMeshRenderer> renderers = new List <SkinnedMeshRenderer> ();
	
	private void Awake ()
	{
		anim						= GetComponent<Animator>();
		nav 						= GetComponent <NavMeshAgent> ();
		// Read before StaggeredUpdate starts overwriting nav.speed, so it keeps the walking speed
		// that was set on the agent.
		walkSpeed 					= nav.speed;
	}

	public void SetID(string _ID)
	{
		uniqueID = _ID;
		// Load later overwrites this name with the saved one.
		animalName = FindObjectOfType<Util>().RandomMiscName();
	}

	// Use this for initialization
	private void Start () 
	{
		if(colours.Count > 0)
		{
			SetColour();
		}
		
		// Animals that are children of a Cart or a Mill take as home the navmesh point nearest the
		// closest Stable-tagged object, measured from the cart's building or from the mill; all
		// others use their spawn position.
		if(!GetComponentInParent <Cart>() && !GetComponentInParent <Mill>())
		{
			homePosition = transform.position;
		}
		else
		{
			Vector3 dest = new Vector3 ();
			if(GetComponentInParent <Cart>())
				dest = Util.FindClosest (GameObject.FindGameObjectsWithTag ("Stable"), GetComponentInParent <Cart>().building.transform).position;
			else
				dest = Util.FindClosest (GameObject.FindGameObjectsWithTag ("Stable"), GetComponentInParent <Mill>().transform).position;
		
			NavMeshHit hit;
		
			NavMesh.SamplePosition (dest, out hit, roamRange, -1);
			// A sampled stable point farther than 80 units is rejected and the CartPos of the
			// cart's building, or of the mill, is used.
			if(Vector3.Distance (hit.position, transform.position) < 80)
				homePosition = hit.position;
			else if(!GetComponentInParent <Cart>())
				homePosition = GetComponentInParent <Mill>().transform.Find ("CartPos").position;
			else if(animalType == "Sheep")
				homePosition = GetComponentInParent <Cart>().building.transform.Find ("CartPos").position;
			else
				homePosition = GetComponentInParent <Cart>().building.transform.Find ("CartPos").position;
		}
		
		// Keys are looked up under the save path plus "?tag=_" + uniqueID + "_", and only for an
		// active object whose ID is set.
		if (Util.loading && gameObject.activeInHierarchy && uniqueID != string.Empty)
		{
			Load (Util.gameToLoad + "?tag=_" + uniqueID + "_");
		}
		
		roamPosition = homePosition;
		followVariance = new Vector3 (Random.Range (-2.5f, 2.5f), 0, Random.Range (-2.5f, 2.5f));
		
		if (GetComponent <AudioSource> ())
		{
			StartCoroutine (EnableAudio());
		}
		
		StartCoroutine (ChangePriority());
		StartCoroutine (StaggeredUpdate());
		// A follow restored by Load is kept.
		if(!followTarget)
			DoAction("Roam");
		
		// homeBuilding is set only when the animal has a Building parent and its own Inventory;
		// only then does StaggeredUpdate sync the owner and the tag.
		if(GetComponentInParent <Building> () && GetComponent<Inventory> ())
			homeBuilding = GetComponentInParent <Building> ();
	}
	
	/// <summary>
	/// Every 20 to 60 seconds reshuffles avoidance priority and follow offset so followers do not
	/// stack, and warps home if its agent is on but off the navmesh.
	/// </summary>
	public IEnumerator ChangePriority()
	{
		// The loop ends once the NavMeshAgent is gone.
		while (nav)
		{
			// The int overload of Random.Range excludes its upper bound, so waits are whole
			// seconds from 20 to 59.
			yield return new WaitForSeconds (Random.Range (20, 60));
			
			if (nav)
			{
				// Priorities fall between 1 and 19. In Unity, a lower value means the agent is
				// more important in avoidance.
				nav.avoidancePriority 	= Random.Range (1, 20);
				followVariance 			= new Vector3 (Random.Range (-2.5f, 2.5f), 0, Random.Range (-2.5f, 2.5f));
				
				// A hauling or arrived animal keeps its agent off.
				if(nav.enabled && !nav.isOnNavMesh)
				{
					nav.Warp (homePosition);
					Debug.Log(name + " we're not on a navmesh - go home");
				}
			}
			else
			{
				break;
			}
		}
		
	}
	
	/// <summary>
	/// Runs for the whole life of the object and polls every 0.1 to 0.5 s instead of every frame.
	/// </summary>
	private IEnumerator StaggeredUpdate()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range (0.1f, 0.5f));
			
			if(!dead)
			{
				if (homeBuilding != null)
				{
					if (homeBuilding.primaryOwner && homeBuilding.primaryOwner != animalOwner)
					{
						animalOwner = homeBuilding.primaryOwner.transform;
					}
					
					if (animalOwner)
					{
						if (animalOwner.CompareTag ("Player"))
						{
							tag = "CompanionPlayer";
						}
						else
						{
							tag = "Companion";
						}
					}
				}
				
				// The part of the desired velocity along the facing direction. For example, a
				// desired velocity of (0,0,2) while facing +z gives 2, and one pointing sideways
				// gives 0.
				speed = Vector3.Project(nav.desiredVelocity, transform.forward).magnitude;

				// Arrival is checked only when the animal roams without a target, or when it is
				// chasing an alert target. The path must be ready, with at most stoppingDistance +
				// 0.5 left: a stopping distance of 1 with 1.4 units remaining counts, but
				// OnArrival fires only once the animal has stopped moving.
				if (((nav.enabled && !followTarget) || (followTarget && onArrival == "Alert")) && !nav.pathPending && nav.hasPath && nav.remainingDistance <= nav.stoppingDistance + 0.5f)
				{
					if(speed == 0 || nav.velocity.sqrMagnitude == 0)
					{
						OnArrival();
					}
				}

				// While the animal pushes a mill, the Walk, Run and Misc flags are left as they
				// are.
				if(!pushingMill)
				{
					if(speed > 0)
					{
						anim.SetBool ("Misc", false);
	
						if(!running)
						{
							anim.SetBool ("Walk", true);
							anim.SetBool ("Run", false);
						}
						else
						{
							anim.SetBool ("Walk", false);
							anim.SetBool ("Run", true);
						}
					}
					else
					{
						anim.SetBool ("Walk", false);
						anim.SetBool ("Run", false);
					}
				}
				
				if(running)
				{
					nav.speed = runSpeed;
				}
				else
				{
					nav.speed = walkSpeed;
				}
				
				if(onArrival == "Alert")
					running = true;
				
				if(followTarget && onArrival != "Alert")
				{
					// The destination is refreshed on every poll. A gap of more than 30 units
					// makes the animal teleport to the offset spot.
					nav.destination = followTarget.position + followVariance;
					
					if(Vector3.Distance (transform.position, followTarget.position) > 30)
					{
						nav.Warp (nav.destination);
					}
					
					// These dogs are recognised by their object name, and they go home when the
					// character they follow is dead or sleeping.
					if(name == "House Dog" || name == "Shepherd Dog")
					{
						if(followTarget.GetComponent <CharacterBase>())
						{
							if (followTarget.GetComponent <CharacterBase>().dead || followTarget.GetComponent <CharacterBase>().action == "Sleep")
							{
								DoAction("GoHome");
							}
						}
						
						if(followTarget && (followTarget.GetComponent <NavMeshAgent>().speed > 2 || nav.remainingDistance >= 20))
							running = true;
						// This check runs last, so the dog runs only while the target's agent
						// speed is above 2 and more than 10 units of path remain. For example,
						// speed 3 with 8 units left means it walks.
						if(followTarget && (followTarget.GetComponent <NavMeshAgent>().speed <= 2 || nav.remainingDistance <= 10))
							running = false;
					}
				}
				
				// A working animal is sent home when the parent Work stops, or when the character
				// it follows is not interacting with something named "Corral".
				if(working && !GetComponentInParent <Work>().workStarted)
				{
					DoAction("GoHome");
					working = false;
				}
				
				if(working && followTarget)
				{
					if(!followTarget.GetComponent <CharacterBase>().interaction 
						|| (followTarget.GetComponent <CharacterBase>().interaction 
						&& followTarget.GetComponent <CharacterBase>().interaction.name != "Corral"))
						{
							DoAction("GoHome");
							working = false;
						}
				}
			}
		}
	}
	
	/// <summary>
	/// Each call switches the agent on, drops any follow target and stops the pending coroutine
	/// before acting. A dead animal ignores every action except "Revive", and an unknown name
	/// leaves the agent on with no new path.
	/// </summary>
	public void DoAction (string _action, Transform _object = null, Vector3 _position = new Vector3())
	{
		nav.enabled			= true;
		followTarget 		= null;
		
		if(currentCoroutine != null)
		{
			StopCoroutine (currentCoroutine);
		}
		
		if(!dead)
		{
			if (_action == "Roam")
			{
				// For example, with a roamRange of 3 the point lies within 3 units of roamPosition
				// and is then snapped to the navmesh within 3 more units.
				Vector3 randomDirection = Random.insideUnitSphere * roamRange + roamPosition;
				NavMeshHit hit;
				NavMesh.SamplePosition (randomDirection, out hit, roamRange, -1);
				NavigateTo (hit.position, "Roam");
			}
			else if(_action == "Haul")
			{
				// "Haul" only leaves the agent off; nothing here moves the animal.
				if(nav.enabled)
				{
					nav.enabled = false;
				}
			}
			else if (_action == "Die")
			{
				dead = true;
				anim.Play ("Die");
			}
			else if (_action == "Follow")
			{
				followTarget	= _object;
			}
			else if (_action == "Patrol")
			{
				roamPosition	= _position;
				NavigateTo (_position, "Roam");
			}
			else if (_action == "GoHome")
			{
				roamPosition	= homePosition;
				NavigateTo (homePosition, "Roam");
			}
			else if (_action == "Stay")
			{
				nav.ResetPath();
				followTarget = null;
				anim.SetBool ("Misc", true);
			}
			else if (_action == "Alert")
			{
				running = true;
				followTarget = _object;
				if(followTarget)
					NavigateTo (followTarget.position, "Alert");
				else
					DoAction ("GoHome");
			}
			else if (_action == "Flee")
			{
				// The trigger collider is switched off so that further contacts do not restart the
				// flight. EnableAlert turns it back on after 10 s, and so does a roam arrival for
				// an animal that avoids humans.
				GetComponent<SphereCollider>().enabled = false;
				
				roamPosition = homePosition;
				// Looks at the target's position mirrored through the animal, which turns it away
				// from the threat. For example, at (0,0,0) with the threat at (2,0,0), it faces
				// (-2,0,0).
				transform.LookAt (2 * transform.position - _object.position);
				// The flight point lies half of roamRange ahead, plus a random offset of up to
				// roamRange.
				Vector3 randomDirection = transform.position + (transform.forward * roamRange / 2);
				randomDirection += Random.insideUnitSphere * roamRange;
				NavMeshHit hit;
				NavMesh.SamplePosition (randomDirection, out hit, roamRange, -1);
				running = true;
				
				if(transform.Find ("FleeingSound"))
					transform.Find ("FleeingSound").GetComponent <AudioSource>().Play ();
				
				StartCoroutine (EnableAlert());
				NavigateTo (hit.position, "Roam", 0);
			}
		}
		else
		{
			if (_action == "Revive")
			{
				dead = false;
				DoAction ("GoHome");
			}
		}
	}
	
	private IEnumerator EnableAlert()
	{
		yield return new WaitForSeconds (10);
		GetComponent<SphereCollider>().enabled = true;
	}
	
	/// <summary>
	/// Half the time plays the Misc idle animation, waits 5 to 14 whole seconds, and then roams
	/// again unless it has started following something.
	/// </summary>
	private IEnumerator RoamActions ()
	{
		if(Random.value > 0.5f)
		{
			anim.SetBool ("Misc", true);
		}
		
		yield return new WaitForSeconds (Random.Range (5, 15));
		
		if(!followTarget)
			DoAction ("Roam");
	}
	
	/// <summary>
	/// Offsets the target by up to ±_variance on x and z and snaps it to the navmesh within 2
	/// units. If the sampling or the path calculation fails, no path is set and no arrival will
	/// fire. A variance above 12 sends the animal home instead.
	/// </summary>
	private void NavigateTo (Vector3 _destination, string _onArrival, int _variance = 0)
	{
		nav.enabled		= true;
		anim.Play ("Idle");
		anim.SetBool ("Misc", false);
		
		onArrival 		= _onArrival;
		
		// An agent off the navmesh is first moved to homePosition so that the path calculation
		// below can work.
		if(!nav.isOnNavMesh)
		{
			nav.Warp (homePosition);
		}
		
		if(_variance > 12)
		{
			DoAction ("GoHome");
			return;
		}

		Vector3 _dest = _destination;
		_dest.z += Random.Range (-_variance, _variance);
		_dest.x += Random.Range (-_variance, _variance);

		NavMeshHit finalHit;
		NavMeshPath path 		= new NavMeshPath ();
		if(NavMesh.SamplePosition (_dest, out finalHit, 2, -1))
		{
			if(!nav.isOnNavMesh)
			{
				Debug.Log(name);
			}
			
			if(nav.CalculatePath (finalHit.position, path))
			{	
				nav.SetPath (path);
			}
		}

	}
	
	/// <summary>
	/// Disables the agent, so StaggeredUpdate skips its arrival check until the next DoAction
	/// switches the agent back on.
	/// </summary>
	private void OnArrival()
	{
		anim.SetBool ("Walk", false);
		anim.SetBool ("Run", false);
		running = false;
		nav.ResetPath();
		nav.enabled = false;
		
		if (onArrival == "Roam")
		{
			if(avoidHumans)
			{
				GetComponent<SphereCollider>().enabled = true;
				running = false;
			}
		
			currentCoroutine = StartCoroutine (RoamActions());
		}
		
		// On an alert arrival, the animal logs the target's current action in its criminal record
		// and alerts the closest Guard if that guard is within 60 units. It then faces the target
		// on the horizontal plane and drops it, and goes home 8 s later.
		if (onArrival == "Alert")
		{
			anim.Play ("Alert");
			
			if(!GetComponent <AudioSource>().isPlaying)
			{
				GetComponent <AudioSource>().loop = true;
				GetComponent <AudioSource>().Play();
			}
			
			followTarget.GetComponent <CharacterBase>().criminalRecord.Add(followTarget.GetComponent <CharacterBase>().action);
			
			Transform guard 		= Util.FindClosest (GameObject.FindGameObjectsWithTag ("Guard"), transform);
			
			if(Vector3.Distance (guard.position, transform.position) <= 60)
				guard.GetComponent <AIManager>().GuardAlert (followTarget);
			
			transform.LookAt (new Vector3 (followTarget.position.x, transform.position.y, followTarget.position.z));
			followTarget = null;
			
			currentCoroutine = StartCoroutine (StopAlert());
		}
		
		onArrival = string.Empty;
	}
	
	private IEnumerator StopAlert()
	{
		yield return new WaitForSeconds (8f);
		DoAction ("GoHome");
	}

	/// <summary>
	/// Plays the clip once every 10 to 79 whole seconds for as long as the object lives.
	/// </summary>
	private IEnumerator EnableAudio()
	{
		GetComponent <AudioSource>().loop = false;
		while (true)
		{
			yield return new WaitForSeconds (Random.Range (10, 80));
			GetComponent <AudioSource>().Play ();
		}
	}
	
	private void OnTriggerEnter (Collider hit)
	{
		if(avoidHumans)
		{
			// Only colliders on layer 15 trigger a flight, and only for animals with avoidHumans
			// set.
			if(hit.gameObject.layer == 15)
			{
				DoAction ("Flee", hit.transform);
			}
		}
	}
	
	private void SetColour()
	{
		// The index is picked once. A value already set, for example by Load, is kept.
		if(selectedColour == -1)
			selectedColour 	= Random.Range (0, colours.Count);
		
		renderers.AddRange(transform.GetComponentsInChildren <SkinnedMeshRenderer> ());
		Material toChange = colours[selectedColour];
		
		foreach(SkinnedMeshRenderer skin in renderers)
		{
			skin.material = toChange;
		}
	}
	
	/// <summary>
	/// Every key is _toSave plus a fixed suffix, and Load uses the "Position" key to tell whether a
	/// save exists. "Follow" is written only when the target has a CharacterBase, and it holds that
	/// character's ID.
	/// </summary>
	public void Save(string _toSave)
	{
		ES2.Save<Vector3> (homePosition, 		_toSave + "HomePosition");
		ES2.Save<int> (selectedColour, 			_toSave + "SelectedColour");
		ES2.Save<Vector3> (transform.position, 	_toSave + "Position");
		ES2.Save<Quaternion> (transform.rotation, _toSave + "Rotation");
		ES2.Save<string> (animalName,				_toSave + "Name");
		ES2.Save<string> (onArrival, 				_toSave + "onArrival");
		ES2.Save<Vector3> (roamPosition, 			_toSave + "RoamPosition");
		
		if(followTarget && followTarget.GetComponent <CharacterBase>())
			ES2.Save<string> (followTarget.GetComponent <CharacterBase>().GetID (), _toSave + "Follow");
	}
	
	private void Load (string _toLoad)
	{
		if(ES2.Exists (_toLoad + "Position"))
		{
			selectedColour 			= ES2.Load <int> (_toLoad + "SelectedColour");
			homePosition 			= ES2.Load <Vector3> (_toLoad + "HomePosition");
			nav.Warp (ES2.Load <Vector3> (_toLoad + "Position"));
			transform.rotation 		= (ES2.Load <Quaternion> (_toLoad + "Rotation"));
			onArrival				= ES2.Load <string> (_toLoad + "onArrival");
			roamPosition 			= ES2.Load <Vector3> (_toLoad + "RoamPosition");
			
			animalName				= ES2.Load <string> (_toLoad + "Name");
			
			if(ES2.Exists (_toLoad + "Follow"))
			{
				// Matches the saved ID against every CharacterBase in the scene; if several match,
				// the last one wins.
				foreach (CharacterBase target in FindObjectsOfType <CharacterBase> ())
				{
					if(target.GetID () == ES2.Load<string> (_toLoad + "Follow"))
					{
						followTarget	= target.transform;
					}
				}
			}

			if(colours.Count > 0)
			{
				SetColour();
			}
			
			if(transform.GetComponentInParent <Corral>() && !followTarget)
			{
				DoAction ("GoHome");
			}
			
			// Outside a corral, the saved onArrival is replayed as an action. "Roam" roams again,
			// and "Alert" has no target here, so DoAction sends the animal home.
			if(!transform.GetComponentInParent <Corral>() && !followTarget)
			{
				if(onArrival != string.Empty)
					DoAction (onArrival, null, transform.position);
				else
					DoAction ("GoHome");
			}
			
			if(followTarget)
				DoAction ("Follow", followTarget);
		}
	}
}
