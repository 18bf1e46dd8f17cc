/*
 * Layer names held as strings, so callers use these fields instead of repeating the literals.
 */
using UnityEngine;

public class Layers {
	public static string Players = "Players";	
	public static string PlayerBullets = "PlayerBullets";
	public static string Enemies = "Enemies";
	public static string EnemyBullets = "EnemyBullets";
	public static string Terrain = "Terrain";
	public static string VisualFluff = "VisualFluff";
}
