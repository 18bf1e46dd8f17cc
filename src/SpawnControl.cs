/*
 * Spawner that keeps up to minEnemies of its own spawns alive, creating one random prefab at most
 * every spawnRate seconds. Each spawn is tracked so that an EnemyKilledEvent for it frees a slot;
 * other deaths are ignored. ShootingBat spawns also get a float point to hover around.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpawnControl : MonoBehaviour
{
    public List<GameObject> spawnableEnemies = new List<GameObject>();

    public float spawnRange = 10;
    public int minEnemies = 10;
    public float spawnRate = 1;

    public GameObject batObject;

    private Animator animator;
    private ParticleSystem particleSystem;
    private int currentEnemyCount = 0;
    private float timeOfLastSpawn;
    private List<Transform> trackedEnemies = new List<Transform>();

    void Start()
    {
        Events.instance.AddListener<EnemyKilledEvent>(OnEnemyKilledEvent);
        animator = transform.GetComponent<Animator>();
        particleSystem = transform.GetComponent<ParticleSystem>();
    }

    void OnDestroy()
    {
        Events.instance.RemoveListener<EnemyKilledEvent>(OnEnemyKilledEvent);
    }

    void Update()
    {
        // This counts only this spawner's own live spawns; with the defaults it adds one per
        // second until ten are alive.
        if (currentEnemyCount < minEnemies && (timeOfLastSpawn + spawnRate) <= Time.time)
        {
            timeOfLastSpawn = Time.time;
            var enemyPrefabIndex = UnityEngine.Random.Range(0, spawnableEnemies.Count);
            GameObject enemy = (GameObject)Instantiate(spawnableEnemies[enemyPrefabIndex], transform.position, Quaternion.identity);
            trackedEnemies.Add(enemy.transform);
            particleSystem.Emit(50);

            ShootingBat shootingBat = enemy.GetComponent<ShootingBat>();
            if (shootingBat != null)
            {
                if (UnityEngine.Random.Range(0, 2) == 0)
                {
                    // The float point is up to spawnRange to the right or left, and one unit above
                    // the spawner.
                    Vector3 floatPos = new Vector2(transform.position.x + UnityEngine.Random.Range(0, spawnRange), transform.position.y + 1);
                    shootingBat.FloatPosition = floatPos;
                }
                else
                {
                    Vector3 floatPos = new Vector3(transform.position.x - UnityEngine.Random.Range(0, spawnRange), transform.position.y + 1);
                    shootingBat.FloatPosition = floatPos;
                }
            }
            currentEnemyCount++;
        }
    }

    void OnEnemyKilledEvent(EnemyKilledEvent e)
    {
        // The Contains check keeps deaths of other spawners' enemies from lowering this count.
        if (trackedEnemies.Contains(e.Enemy))
        {
            trackedEnemies.Remove(e.Enemy);
            currentEnemyCount--;
        }
    }
}
