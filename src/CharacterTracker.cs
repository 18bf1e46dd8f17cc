/*
 * Tracks players and power crystals and checks each frame whether each one lies inside the screen.
 * Offscreen targets get an indicator placed near the screen edge and turned toward them. A
 * non-crystal target offscreen for over one second is dealt damage equal to its MaxHealth once the
 * scan is done. Spawn, death, pilot-change and crystal-collected callbacks add or drop entries
 * along with their indicators.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Only ToFollow is serialized; the other fields are runtime state that the tracker sets.
/// </summary>
[System.Serializable]
public class FollowTarget
{
	public Transform ToFollow;
	[System.NonSerialized]
	public bool IsPriorityFollow;
	[System.NonSerialized]
	public GameObject Indicator;
	[System.NonSerialized]
	public float TimeOffscreen;
	[System.NonSerialized]
	public bool IsCrystal;
	[System.NonSerialized]
	public bool isOnScreen = true;
}

public class CharacterTracker : MonoBehaviour {

	public FollowTarget[] StartFollowTargets;
	public GameObject OffscreenIndicatorPrefab;

	private List<FollowTarget>_followTargets;
	/// <summary>
	/// Rebuilt at the start of each Update, filled during the scan, and damaged after it.
	/// </summary>
	private List<Health> _toKill;
		
	void OnDestroy()
	{
		Events.instance.RemoveListener<PlayerCharacterSpawnedEvent>(player_character_spawned_handler);
		Events.instance.RemoveListener<PlayerCharacterDeathEvent>(player_character_death_handler);
		Events.instance.RemoveListener<PilotChangedEvent>(pilot_changed_event_handler);
	}

	// Use this for initialization
	void Start () {
		Events.instance.AddListener<PlayerCharacterSpawnedEvent>(player_character_spawned_handler);
		Events.instance.AddListener<PlayerCharacterDeathEvent>(player_character_death_handler);
		Events.instance.AddListener<PilotChangedEvent>(pilot_changed_event_handler);

		_followTargets = new List<FollowTarget>();
		for(int i=0;i<StartFollowTargets.Length;i++)
		{
			_followTargets.Add(StartFollowTargets[i]);
		}

		// Crystals present at Start become crystal targets, which are never killed and get magenta
		// indicators.
		PowerCrystal[] crystals = FindObjectsOfType<PowerCrystal> ();
		foreach (var crystal in crystals)
		{
			FollowTarget newTarget = new FollowTarget ();
			newTarget.ToFollow = crystal.transform;
			newTarget.IsCrystal = true;
			_followTargets.Add (newTarget);
			crystal.OnCrystalCollected += CrystalCollected;
		}
	}
	/// <summary>
	/// Matches by transform. If several entries match, each matching indicator is destroyed, but
	/// only the last match is removed from the list.
	/// </summary>
	private void CrystalCollected(PowerCrystal crystal)
	{
		FollowTarget toRemove = null;

		for(int i=0; i < _followTargets.Count; i++)
		{
			if (_followTargets [i].ToFollow == crystal.transform) 
			{
				Debug.Log ("Found Transform");
				toRemove = _followTargets [i];
				if (_followTargets [i].Indicator != null) 
				{
					Destroy (_followTargets [i].Indicator);
				}
			}
		}
		if(toRemove != null)
		{
			Debug.Log ("Removed");
			_followTargets.Remove (toRemove);
		}
	}
	
	// Update is called once per frame
	void Update () {
		_toKill = new List<Health> ();
		foreach (FollowTarget target in _followTargets) 
		{
			check_offscreen (target);
		}
		// Damage waits until the foreach over _followTargets ends, so any list change made from
		// TakeDamage cannot happen in the middle of the iteration.
		kill_offscreen_targets ();
	}



	private void kill_offscreen_targets()
	{
		if (_toKill.Count > 0) 
		{
			for (int i = 0; i < _toKill.Count; i++) 
			{
				_toKill [i].TakeDamage (_toKill[i].MaxHealth, transform);
			}
		}
	}

	private void check_offscreen(FollowTarget target)
	{
		Vector3 screenPos = Camera.main.WorldToScreenPoint (target.ToFollow.transform.position);
		if (screenPos.x > 0 && screenPos.x < Screen.width && screenPos.y > 0 && screenPos.y < Screen.height) 
		{
			target.isOnScreen = true;
			target.TimeOffscreen = 0f;
			if (target.Indicator != null) 
			{
				Destroy (target.Indicator);
			}
		}
		else
		{
			target.isOnScreen = false;
			target.TimeOffscreen += Time.deltaTime;
			// TimeOffscreen resets whenever the target is seen, so the one-second limit needs
			// continuous time offscreen.
			if (target.TimeOffscreen > 1f&&target.IsCrystal==false) 
			{
				Health targetHealth = target.ToFollow.GetComponent<Health> ();
				_toKill.Add (targetHealth);
				Destroy (target.Indicator);
				
			}
		}
		if (target.isOnScreen == false) 
		{
			Vector3 screenCenter = new Vector3 (Screen.width, Screen.height, 0) / 2;
			screenPos -= screenCenter;
			// The angle is measured from the screen center and turned by -90 degrees, so cos holds
			// the vertical component and sin the horizontal one, and m is the slope y/x of the
			// line toward the target.
			float angle = Mathf.Atan2 (screenPos.y, screenPos.x);
			angle -= 90 * Mathf.Deg2Rad;
			float cos = Mathf.Cos (angle);
			float sin = -Mathf.Sin (angle);
		
			screenPos = screenCenter + new Vector3 (sin * 150, cos * 150, 0);
			float m = cos / sin;
			Vector3 screenBounds = screenCenter * 0.9f;
			// The indicator goes where that line meets the top or bottom of a box at 90% of the
			// half-screen, or a side if that point is too far out. On 1920x1080 the box is
			// (864,486); a target at relative (1000,500) has m 0.5, so x = 486/0.5 = 972 > 864,
			// and it moves to (864 - 15 * scale, 432).
			if (cos > 0) 
			{
				screenPos = new Vector3 (screenBounds.y / m, screenBounds.y, 0);
			} 
			else
			{
				screenPos = new Vector3 (-screenBounds.y / m, -screenBounds.y,0);
			}
			
			if(screenPos.x>screenBounds.x)
			{
				screenPos = new Vector3 (screenBounds.x - 15 * transform.localScale.x, screenBounds.x * m, 0);
			}
			else if(screenPos.x<-screenBounds.x)
			{
				screenPos = new Vector3 (-screenBounds.x + 15 * transform.localScale.x, -screenBounds.x * m, 0);
			}
			screenPos += screenCenter;


			Vector3 worldPos = Camera.main.ScreenToWorldPoint (screenPos);
			worldPos.z = 0;
			// Rotating by the direction minus 90 degrees turns the indicator's local up axis
			// toward the target.
			Quaternion indicatorRotation = Quaternion.Euler (0, 0, angle * Mathf.Rad2Deg);

			// The indicator is created on the first offscreen frame and moved on later ones; it is
			// destroyed when the target is back on screen.
			if(target.Indicator==null)
			{
				target.Indicator = (GameObject)Instantiate(OffscreenIndicatorPrefab,worldPos,indicatorRotation);
				set_indicator_color (target);
			}
			else
			{
				target.Indicator.transform.position = worldPos;
				target.Indicator.transform.rotation = indicatorRotation;
			}
		}
	}

	private void set_indicator_color(FollowTarget target)
	{
		if (target.Indicator != null) 
		{
			if (target.IsCrystal == false) 
			{
				// Player indicators copy the tint of the first SpriteRenderer found on the target
				// or its children.
				SpriteRenderer playerSprite = target.ToFollow.GetComponentInChildren<SpriteRenderer> ();
				SpriteRenderer indicatorSprite = target.Indicator.GetComponent<SpriteRenderer> ();
				indicatorSprite.color = playerSprite.color;
			} else 
			{
				SpriteRenderer indicatorSprite = target.Indicator.GetComponent<SpriteRenderer> ();
				indicatorSprite.color = Color.magenta;
			}
		}
	}

	private void player_character_spawned_handler( PlayerCharacterSpawnedEvent e )
	{
		FollowTarget spawnedTarget = new FollowTarget();
		spawnedTarget.ToFollow = e.SpawnedPlayerCharacter;
		_followTargets.Add( spawnedTarget );
	}

	private void player_character_death_handler( PlayerCharacterDeathEvent e )
	{
		// Only the first entry matching the dead player's transform is removed, along with its
		// indicator.
		FollowTarget deadTarget = null;
		foreach(var target in _followTargets)
		{
			if(e.DeadPlayer.transform == target.ToFollow)
			{
				deadTarget = target;
				break;
			}
		}
		_followTargets.Remove( deadTarget );
		if( deadTarget != null )
		{
			Destroy( deadTarget.Indicator );
		}
	}
	
	private void pilot_changed_event_handler( PilotChangedEvent e )
	{
		if(e.NewPilotPlayerController != null)
		{
			// A player who becomes the new pilot stops being tracked. Its first match, searched
			// from the end, is dropped with its indicator.
			for( int i = _followTargets.Count - 1; i >= 0; i-- )
			{
				if( _followTargets[i].ToFollow == e.NewPilotPlayerController.transform )
				{
					Destroy( _followTargets[i].Indicator );
					_followTargets.Remove( _followTargets[i]);
					break;
				}
			}
		}
	}
}
