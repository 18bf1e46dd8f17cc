/*
 * Places the camera at a fixed depth offset from a focal point, which eases toward the average
 * position of registered CameraFollowTargets, and adds jitter from shake events. Targets register
 * and unregister themselves; with none registered, the last focal point is kept. A key, F1 by
 * default, toggles gizmo drawing for this camera and its targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class SmartCamera : MonoBehaviour
{
	private Camera parentCamera;
	private Vector3 currentFocalPoint;

	private Vector3 desiredFocalPoint;

	private List<CameraFollowTarget> playerCameraTargets = new List<CameraFollowTarget>();

	private float zOffset;

	private List<CameraShakeEvent> cameraShakeEvents = new List<CameraShakeEvent>();

	public KeyCode toggleDebugDrawKeyCode = KeyCode.F1;
	private bool isDebugDrawEnabled;
	public bool IsDebugDrawEnabled
	{
		get
		{
			return isDebugDrawEnabled;
		}
	}

	private float shakeIntensity;

	private Vector3 shakePositionOffset;

	void Awake()
	{
		parentCamera = this.GetComponent<Camera>();
		Events.instance.AddListener<CameraShakeEvent> (OnCameraShakeEvent);

		// The starting z becomes the depth offset that the camera keeps from the focal point.
		zOffset = this.transform.position.z;
	}

	void OnDestroy()
	{
		Events.instance.RemoveListener<CameraShakeEvent> (OnCameraShakeEvent);
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
		if( Input.GetKeyDown( toggleDebugDrawKeyCode ) )
		{
			isDebugDrawEnabled = !isDebugDrawEnabled;
		}

		ProcessShakeEvents();

		Vector3 shakeOffsetEvals = Vector3.zero;
		if(shakeIntensity > 0f)
		{
			shakeOffsetEvals = Random.insideUnitCircle * shakeIntensity;
		}
		// The offset eases toward a new random point inside a circle of radius shakeIntensity,
		// moving 10 * deltaTime of the way each frame. This makes it jitter smoothly and settle
		// back to zero once the intensity is 0.
		shakePositionOffset = Vector3.Lerp( shakePositionOffset, shakeOffsetEvals, 10f * Time.deltaTime);

		UpdateDesiredFocalPoint();

		// At 60 frames per second the factor is about 0.033, so roughly 3% of the gap is closed
		// each frame.
		currentFocalPoint = Vector3.Lerp (currentFocalPoint, desiredFocalPoint, 2f * Time.deltaTime);
		Vector3 cameraPosition = currentFocalPoint + (Vector3.forward * zOffset);
		this.transform.position = cameraPosition + shakePositionOffset;
		// The look direction is always -zOffset along world z, for example +z for a starting z of
		// -10, so the rotation changes only with the sign of zOffset.
		this.transform.rotation = Quaternion.LookRotation(currentFocalPoint - cameraPosition);
	}

	private void UpdateDesiredFocalPoint()
	{
		if(playerCameraTargets.Count > 0)
		{
			Vector3 newDesiredFocalPoint = Vector3.zero;
			foreach (CameraFollowTarget followTarget in playerCameraTargets)
			{
				newDesiredFocalPoint += followTarget.DesiredFocalPoint;
			}
			// A plain mean: targets at (0,0) and (4,2) give (2,1).
			newDesiredFocalPoint /= playerCameraTargets.Count;
			desiredFocalPoint = newDesiredFocalPoint;
		}
	}

	private void OnCameraShakeEvent(CameraShakeEvent e)
	{
		cameraShakeEvents.Add (e);
	}

	private void ProcessShakeEvents()
	{
		if(cameraShakeEvents.Count>0)
		{
			float newShakeIntensity = 0;
			for(int i = cameraShakeEvents.Count - 1; i >= 0; i--)
			{
				CameraShakeEvent shakeEvent = cameraShakeEvents[i];
				if(shakeEvent.isPersistent==false)
				{
					shakeEvent.duration -= Time.deltaTime;
				}
				// Non-persistent events are dropped once their duration reaches zero. Each
				// remaining event raises the intensity to its own value if that is larger.
				if(shakeEvent.duration<=0&&shakeEvent.isPersistent==false)
				{
					cameraShakeEvents.RemoveAt(i);
				}
				else
				{
					newShakeIntensity = Mathf.Max(newShakeIntensity,shakeEvent.intensity);
				}
			}
			shakeIntensity = newShakeIntensity;
		}
	}

	public void AddPlayerCameraTarget(CameraFollowTarget newCameraTarget)
	{
		// Duplicate registrations are ignored, so each target counts once in the average.
		if(!playerCameraTargets.Contains(newCameraTarget))
		{
			playerCameraTargets.Add(newCameraTarget);
		}
	}

	public void RemovePlayerCameraTarget(CameraFollowTarget oldCameraTarget)
	{
		if(playerCameraTargets.Contains(oldCameraTarget))
		{
			playerCameraTargets.Remove(oldCameraTarget);
		}
	}
	
	void OnDrawGizmos()
	{
		if(isDebugDrawEnabled)
		{
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere(currentFocalPoint,1f);
			Gizmos.color = Color.green;
			Gizmos.DrawWireSphere(desiredFocalPoint, 1f);
		}
	}
}
