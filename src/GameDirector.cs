/*
 * Each frame, watches every input device. The first time a device without a player presses
 * Action1, it makes a Player holding that device and the next colour, raises PlayerJoinedEvent,
 * then spawns that player's character at SpawnPoint. SpawnPlayerCharacter clones the prefab, hands
 * it the player and raises PlayerCharacterSpawnedEvent. It accepts any position.
 */
using System.Collections.Generic;
using UnityEngine;
using InControl;

namespace SP
{
    /// <summary>
    /// Joins a player for each device that presses Action1, and spawns player characters.
    /// </summary>
    public class GameDirector : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; if several directors exist, the last one to wake is stored.
        /// </summary>
        public static GameDirector instance;

        public GameObject PlayerCharacterPrefab;
        public Transform SpawnPoint;
        public Color[] PlayerColours;

        private List<Player> _players = new List<Player>();

        void Awake()
        {
            instance = this;
        }

        void Update()
        {
            foreach (InputDevice device in InputManager.Devices)
            {
                // A device that already has a player is skipped, so its later presses never join
                // again.
                if (HasPlayer(device) || !device.Action1.WasPressed)
                {
                    continue;
                }

                Player player = new GameObject("Player " + (_players.Count + 1)).AddComponent<Player>();
                player.InputDevice = device;
                // Colours are handed out in order.
                player.playerColour = PlayerColours[_players.Count];
                _players.Add(player);

                Events.instance.Raise(new PlayerJoinedEvent(player));
                SpawnPlayerCharacter(player, SpawnPoint.position);
            }
        }

        bool HasPlayer(InputDevice device)
        {
            return _players.Exists(p => p.InputDevice == device);
        }

        public void SpawnPlayerCharacter(Player player, Vector3 position)
        {
            GameObject character = (GameObject)Instantiate(PlayerCharacterPrefab, position, Quaternion.identity);
            character.GetComponent<PlayerController>().SetPlayer(player);
            Events.instance.Raise(new PlayerCharacterSpawnedEvent(character.transform));
        }
    }
}
