/*
 * Contract for objects that a player character can use.
 */
using UnityEngine;

public interface IUsable {
	void Use (PlayerController usingCharacter);
}
