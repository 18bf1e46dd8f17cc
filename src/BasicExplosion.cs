/*
 * One-shot explosion effect: on spawn it scatters smoke puffs and burning debris outward from its
 * position and removes itself after one second. The spread scales with the object's x scale.
 */
using UnityEngine;

public class BasicExplosion : MonoBehaviour {
    public AudioClip sfxExplosion;
    public GameObject smokePrefab;
    public GameObject flamingDebrisPrefab;
    public int smokeCount = 5;
    public int debrisCount = 2;
    public float smokeBurstSpeed = 1;

    void Start () {
        Destroy(gameObject, 1);

        SpawnSmoke();
        SpawnFlamingDebris();
	}

    void SpawnSmoke()
    {
        //spawn count smoke pufs orbiting this object randomly
        for (int i = 0; i < smokeCount; i++) {
            // The offset doubles as the velocity, so puffs spawned farther from the centre fly out
            // faster; with x scale 4 the offset reaches up to 2 units.
            var randomLoc = (Vector3)UnityEngine.Random.insideUnitCircle * transform.localScale.x * .5f;
            var smoke = (GameObject)Instantiate(smokePrefab, transform.position + randomLoc, Quaternion.identity);
            var star = smoke.GetComponent<SmokeParticle>();
            star.radius = transform.localScale.x * .5f;
            // The final puff size is random between 0.3 and half the x scale.
            star.radius = UnityEngine.Random.Range(.3f, transform.localScale.x * .5f);
            smoke.GetComponent<Rigidbody2D>().velocity = randomLoc * smokeBurstSpeed;
        }
    }

    void SpawnFlamingDebris()
    {
        // Flung outward like the smoke: offset within half the x scale, velocity proportional to it.
        for (int i = 0; i < debrisCount; i++) {
            var randomLoc = (Vector3)UnityEngine.Random.insideUnitCircle * transform.localScale.x * .5f;
            var debris = (GameObject)Instantiate(flamingDebrisPrefab, transform.position + randomLoc, Quaternion.identity);
            debris.GetComponent<Rigidbody2D>().velocity = randomLoc * smokeBurstSpeed;
        }
    }
}
