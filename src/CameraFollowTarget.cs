/*
 * Reports this object's position to the SmartCamera on the main camera, which averages all
 * registered targets, and it is registered only while this component is enabled.
 */
using UnityEngine;

public class CameraFollowTarget : MonoBehaviour
{
	private SmartCamera smartCamera;
	protected Vector3 desiredFocalPoint;

	public Vector3 DesiredFocalPoint
	{
		get
		{ return desiredFocalPoint;}
	}

	void Awake()
	{
		
		smartCamera = Camera.main.GetComponent<SmartCamera>();
	}

	// Use this for initialization
	void Start ()
	{
		
	}

	void OnEnable()
	{
		smartCamera.AddPlayerCameraTarget(this);
	}

	void OnDisable()
	{
		smartCamera.RemovePlayerCameraTarget(this);
	}

	// Update is called once per frame
	void LateUpdate ()
	{
		// Written in LateUpdate, which runs after Update, so SmartCamera's Update reads the
		// previous frame's position.
		desiredFocalPoint = transform.position;
	}


	void OnDrawGizmos()
	{
		if(smartCamera != null && smartCamera.IsDebugDrawEnabled)
		{
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireCube(desiredFocalPoint,0.5f * Vector3.one);
		}
	}
}
