// A small stand-in replacement for the InControl input library, written from its callers in src/.
using UnityEngine;

namespace InControl
{
	/// <summary>
	/// Updates the input once a frame; place one in the scene.
	/// </summary>
	public class InControlManager : MonoBehaviour
	{
		void Update()
		{
			InputManager.Update();
		}
	}
}
