/*
 * Event payload types for the Events dispatcher, where listeners subscribe per type; each type
 * carries only the data passed to its constructor.
 */
using UnityEngine;

public class GameEvent {}

public class PlayerJoinedEvent : GameEvent
{
  public Player JoinedPlayer;
  
  public PlayerJoinedEvent(Player joinedPlayer)
  {
    this.JoinedPlayer = joinedPlayer;
  }
}

public class PlayerCharacterSpawnedEvent : GameEvent
{
	public Transform SpawnedPlayerCharacter;
	
	public PlayerCharacterSpawnedEvent(Transform spawnedPlayerCharacter)
	{
		this.SpawnedPlayerCharacter = spawnedPlayerCharacter;
	}
}

public class PlayerCharacterDeathEvent : GameEvent
{
  public PlayerController DeadPlayer;
  
  public PlayerCharacterDeathEvent(PlayerController player)
  {
    this.DeadPlayer = player;
  }
}

public class CameraShakeEvent : GameEvent
{
	/// <summary>
	/// The cameras use the largest intensity among live shake events as their shake radius.
	/// </summary>
	public float intensity;
	/// <summary>
	/// Seconds left. The cameras count it down each update unless isPersistent is set, then drop
	/// the event.
	/// </summary>
	public float duration;
	/// <summary>
	/// A persistent event never expires on its own.
	/// </summary>
	public bool isPersistent;
	
	public CameraShakeEvent(float intensity, float duration, bool isPersistent)
	{
		this.intensity = intensity;
		this.duration = duration;
    	this.isPersistent = isPersistent;
	}
}

public class EnemyKilledEvent : GameEvent
{
	public Transform Enemy;
	public EnemyKilledEvent(Transform enemy)
	{
		Enemy = enemy;
	}
}

public class PilotChangedEvent : GameEvent
{
	/// <summary>
	/// The player controller that became pilot. Both cameras and the tracker stop following it, and
	/// a null value is ignored.
	/// </summary>
	public PlayerController NewPilotPlayerController;
	
  public PilotChangedEvent(PlayerController newPilotPlayerController)
  {
    this.NewPilotPlayerController = newPilotPlayerController;
  }
}

public class GameCompletedEvent : GameEvent
{
  public bool GameWon;

  public GameCompletedEvent(bool won)
  {
    this.GameWon = won;
  }
}
