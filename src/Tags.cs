/*
 * Tag names held as strings, so callers compare against these fields instead of repeating the
 * literals.
 */
using UnityEngine;

public class Tags {
	public static string Player = "Player";
	public static string PlayerCharacter = "PlayerCharacter";
	public static string Enemy = "Enemy";
	public static string QuinJet = "QuinJet";
	public static string Terrain = "Terrain";
	public static string PowerGem = "PowerGem";
	public static string Crystal = "Crystal";
}
