/*
 * Spawns the explosion prefab at a point, loading it from Resources only once and scaling it by
 * radius.
 */
using UnityEngine;

public class MasterExploder {

	private static GameObject explosionPrefab;

	public static void SpawnExplosionAt (Vector2 position, float radius) {
		if (explosionPrefab == null) {
			explosionPrefab = Resources.Load<GameObject> ("Explosions/BasicExplosion/BasicExplosion");
		}
		GameObject go = (GameObject) MonoBehaviour.Instantiate (explosionPrefab, position, Quaternion.identity);
		// Radius 2 gives a localScale of (2, 2, 2).
		go.transform.localScale = Vector3.one * radius;
	}
}
