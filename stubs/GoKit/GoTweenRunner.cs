// A small stand-in replacement for the GoKit tween library, written from its callers in src/.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Advances the playing chains every frame. Made on the first play, on a GameObject of its own,
/// and made again if that object was destroyed.
/// </summary>
public class GoTweenRunner : MonoBehaviour
{
	static GoTweenRunner instance;

	List<GoTweenChain> chains = new List<GoTweenChain>();

	internal static void Run( GoTweenChain chain )
	{
		if (instance == null)
		{
			instance = new GameObject( "GoTweenRunner" ).AddComponent<GoTweenRunner>();
		}
		if (!instance.chains.Contains( chain ))
		{
			instance.chains.Add( chain );
		}
	}

	internal static void Stop( GoTweenChain chain )
	{
		if (instance != null)
		{
			instance.chains.Remove( chain );
		}
	}

	void Update()
	{
		foreach (GoTweenChain chain in chains.ToArray())
		{
			if (!chain.Update( Time.deltaTime ))
			{
				chains.Remove( chain );
			}
		}
	}
}
