/*
 * Moves and zooms an orthographic camera so that a set of Collider2D targets stays framed. Each
 * FixedUpdate it unions the targets' bounds and aims at the center, or with a PriorityTarget at
 * the point halfway between that target and the center. It eases toward that point with
 * SmoothDamp, sets orthographicSize from the larger extent, then adds a shake offset. Spawn, death
 * and pilot-change events add or remove colliders, and shake events feed the intensity.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameCamera : MonoBehaviour {


	public Collider2D[] StartupTargets;
	/// <summary>
	/// Also added to the follow list in Awake, so its bounds are inside the union too.
	/// </summary>
	public Collider2D PriorityTarget;
	public float MaxPriorityDistance = 5f;
	public float ZoomFactor = 0.75f;
	public float MaxZoom = 5f;
	/// <summary>
	/// Used as the upper clamp on orthographicSize, with MaxZoom as the lower one.
	/// </summary>
	public float MinZoon = 20f;

	private List<Collider2D> _followTargets;
	private Bounds _followBounds;
	private Vector3 _velocity;

	private List<CameraShakeEvent> _cameraShakeEvents = new List<CameraShakeEvent>();
	private float _shakeIntensity;
	private Vector3 _shakePositionOffset;

	private Vector3 _followPoint;


	void OnDrawGizmos () 
	{
		Gizmos.color = Color.blue;
		if (_followTargets != null) 
		{
			Gizmos.DrawWireCube (_followBounds.center, _followBounds.size);
			Gizmos.DrawWireSphere (_followBounds.center, 0.5f);
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere (_followPoint, 0.75f);
		}
			
		Gizmos.color = Color.green;
		Gizmos.DrawWireSphere (transform.position, 1f);
	}


	void OnDestroy()
	{
		Events.instance.RemoveListener<PlayerCharacterSpawnedEvent> (player_character_spawned_handler);
		Events.instance.RemoveListener<PlayerCharacterDeathEvent> (player_character_death_handler);
		Events.instance.RemoveListener<PilotChangedEvent>(pilot_changed_event_handler);
		Events.instance.RemoveListener<CameraShakeEvent> (OnCameraShakeEvent);
	}

	// Use this for initialization
	void Awake () {
		Events.instance.AddListener<PlayerCharacterSpawnedEvent> (player_character_spawned_handler);
		Events.instance.AddListener<PlayerCharacterDeathEvent> (player_character_death_handler);
		Events.instance.AddListener<PilotChangedEvent>(pilot_changed_event_handler);
		Events.instance.AddListener<CameraShakeEvent> (OnCameraShakeEvent);

		_followTargets = new List<Collider2D> ();
		for(int i=0;i<StartupTargets.Length;i++)
		{
			_followTargets.Add(StartupTargets[i]);
		}
		if (PriorityTarget != null) 
		{
			_followTargets.Add (PriorityTarget);
		}
	}


	void FixedUpdate () 
	{		
		// Destroyed targets are dropped; with none left, the last bounds are kept.
		_followBounds = calculate_bounds();
		Vector3 followPoint = _followBounds.center;

		if (PriorityTarget != null) 
		{
			followPoint = calculate_priority_follow_point ();
		}
		followPoint.z = transform.position.z;
		_followPoint = followPoint;
		float dist = Vector3.Distance (_followPoint, transform.position);
		// The smoothing time is the inverse of the distance, so far targets are caught faster: 4
		// units gives 0.25 s, and 0.5 units gives 2 s.
		float c = 1f / ((dist));
		transform.position = Vector3.SmoothDamp(transform.position, _followPoint,ref _velocity,c, Mathf.Infinity);

		// Example: extents (12,6) and ZoomFactor 0.75 give 9, inside the 5 to 20 clamp. The size
		// then moves 5 * deltaTime of the way there per step, which is 0.1 at a 0.02 s fixed step.
		float dimension = _followBounds.extents.x > _followBounds.extents.y ? _followBounds.extents.x * ZoomFactor : _followBounds.extents.y * ZoomFactor;
		dimension = Mathf.Clamp (dimension, MaxZoom, MinZoon);
		Camera.main.orthographicSize = Mathf.Lerp (Camera.main.orthographicSize, dimension, 5f * Time.deltaTime);

		process_shake_events ();


		Vector3 shakeOffsetEvals = Vector3.zero;
		if(_shakeIntensity > 0f)
		{
			shakeOffsetEvals = Random.insideUnitCircle * _shakeIntensity;
		}
		_shakePositionOffset = Vector3.Lerp (_shakePositionOffset, shakeOffsetEvals, 10f * Time.deltaTime);
		// The shake offset is added after smoothing, so the next step's SmoothDamp starts from the
		// shaken position.
		transform.position += _shakePositionOffset;
	}

	private Vector3 calculate_priority_follow_point()
	{
		Vector3 worldCenter = _followBounds.center;
		Vector3 priorityCenter = PriorityTarget.bounds.center;


		Vector3 followPoint = Vector3.Lerp (worldCenter, priorityCenter, 0.5f);
		return followPoint;
	}

	private Bounds calculate_bounds ()
	{
		_followTargets.RemoveAll (target => target == null);
		// Seeding with the first target's bounds keeps the origin out of the union, since a
		// default Bounds would start at zero.
		Bounds bounds = _followTargets.Count > 0 ? _followTargets [0].bounds : _followBounds;
		foreach(var target in _followTargets)
		{
			bounds.Encapsulate (target.bounds);
		}
		return bounds;
	}



	private void player_character_spawned_handler( PlayerCharacterSpawnedEvent e )
	{
		Collider2D spawnedPlayerCollider = e.SpawnedPlayerCharacter.GetComponent<Collider2D>();
		_followTargets.Add (spawnedPlayerCollider);
	}
	 
	private void player_character_death_handler( PlayerCharacterDeathEvent e )
	{
		Collider2D deadTargetCollider = e.DeadPlayer.gameObject.GetComponent<Collider2D> ();
		// Remove leaves the list unchanged if that collider is not in it.
		_followTargets.Remove (deadTargetCollider);
	}

	private void pilot_changed_event_handler( PilotChangedEvent e )
	{
		if(e.NewPilotPlayerController != null)
		{
			var newColldier = e.NewPilotPlayerController.GetComponent<Collider2D>();
			_followTargets.Remove(newColldier);
		}
	}

	private void OnCameraShakeEvent(CameraShakeEvent e)
	{
		_cameraShakeEvents.Add (e);
	}

	private void process_shake_events()
	{
		if(_cameraShakeEvents.Count > 0)
		{
			float newShakeIntensity = 0f;
			for(int i=_cameraShakeEvents.Count-1;i>=0;i--)
			{
				CameraShakeEvent shakeEvent = _cameraShakeEvents[i];
				if(shakeEvent.isPersistent==false)
				{
					shakeEvent.duration -= Time.deltaTime;
				}
				// Persistent events never count down and stay in the list. The others are dropped
				// once their duration reaches zero.
				if(shakeEvent.duration<=0f&&shakeEvent.isPersistent==false)
				{
					_cameraShakeEvents.RemoveAt(i);
				}
				else
				{
					newShakeIntensity = Mathf.Max(newShakeIntensity,shakeEvent.intensity);
				}
			}
			// The intensity is the largest among the remaining events, and becomes 0 on the step
			// the last one expires.
			_shakeIntensity = newShakeIntensity;
		}
	}
}
