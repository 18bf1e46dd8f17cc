using UnityEngine;

public class BackgroundCloud : MonoBehaviour
{
	private CloudManager parentCloudManager;

	public void SetParentCloudManager(CloudManager newParent)
	{
		parentCloudManager = newParent;
	}

	//called when sprite leaves the camera
	void OnBecameInvisible()
	{
    		//Safety check needed for editor
		if(parentCloudManager!=null)
		{
			// Runs once no camera renders the sprite, including the editor Scene view.
			parentCloudManager.OnCloudBecameInvisible(this);
		}
	}
}
