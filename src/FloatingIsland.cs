/*
 * Platform held up by a set of power crystals. When the last crystal is collected, it becomes a
 * falling dynamic body, shakes its visual and sets off random explosions across its area. After
 * disableTime its collider is switched off, then the visual fades out over fadeTime and the object
 * is destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FloatingIsland : MonoBehaviour
{
    public GameObject islandVisual;
    public Collider2D collider;
    public ParticleSystem fallParticles;
    public List<PowerCrystal> crystals;
    public float fallGravity = .1f;
    public float disableTime = 5f;
    public float fadeTime = 3f;
    float timer;
    bool isFalling;
    Vector2 extents;

    // Start is called before the first frame update
    void Start()
    {
        // Half-size of the collider, cached once and used as the spread of the explosions while
        // falling.
        extents = collider.bounds.extents;
        foreach(PowerCrystal pc in crystals)
        {
            pc.OnCrystalCollected += OnLoseCrystal;
        }
    }

    void OnLoseCrystal(PowerCrystal crystal) {
        crystals.Remove(crystal);
        // The fall starts only once every listed crystal has been collected.
        if(crystals.Count <= 0) {
            StartFalling();
        }
    }

    void StartFalling()
    {
        GetComponent<Rigidbody2D>().isKinematic = false;
        GetComponent<Rigidbody2D>().gravityScale = fallGravity;
        fallParticles.Play();
        isFalling = true;
    }

    // Update is called once per frame
    void Update()
    {
        if(isFalling && islandVisual)
        {
            //shake the island visuals
            islandVisual.transform.localPosition = UnityEngine.Random.insideUnitCircle * 0.02f;
            islandVisual.transform.localRotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(-1f, 1f));

            // There is about a 30% chance each frame, so the explosion rate depends on frame rate.
            if(UnityEngine.Random.value > .7f) {
                MasterExploder.SpawnExplosionAt((Vector2)transform.position + new Vector2(UnityEngine.Random.Range(-extents.x, extents.x), UnityEngine.Random.Range(-extents.y, extents.y)), 5f);
            }

            //flicker explosions on to hit any players who are close underneath
            timer += Time.deltaTime;
            if(collider.enabled && timer >= disableTime) {
                DisableIsland();
            } else if (!collider.enabled) {
                var c = islandVisual.GetComponent<SpriteRenderer>().color;
                // DisableIsland restarts timer at zero, so alpha fades linearly; with fadeTime 3,
                // alpha is 0.5 at 1.5 seconds.
                c.a = 1 - (timer / fadeTime);
                islandVisual.GetComponent<SpriteRenderer>().color = c;

                if(timer > fadeTime) {
                    Destroy(gameObject);
                }
            }
        }
    }

    public void DisableIsland()
    {
        collider.enabled = false;
        timer = 0;
    }
}
