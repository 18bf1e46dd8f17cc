using System.Linq;
using UnityEngine;

/// <summary>What the tests share: enemies made from the level's templates, health and the tracker's arrows.</summary>
static class Scene
{
	public static T Spawn<T>(Level level, float x, float y) where T : EnemyControl
	{
		return ((GameObject)Object.Instantiate(level.Enemies[typeof(T).Name], new Vector3(x, y), Quaternion.identity)).GetComponent<T>();
	}

	public static float HealthOf(Component c) { return c.GetComponent<Health>().CurrentHealth; }

	/// <summary>The tracker's arrows of that colour.</summary>
	public static int Arrows(Color colour) { return Level.Arrows().Count(r => r.color == colour); }
}
