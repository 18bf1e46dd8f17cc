/*
 * Smoke puff that shrinks and fades linearly to nothing over its lifespan, then destroys itself;
 * it requests a camera shake when it starts.
 */
using UnityEngine;

public class SmokeParticle : MonoBehaviour {
    public float lifespan = 1;
    public float radius = 1;

    float timeLeft;
    SpriteRenderer sr;
    Color baseColor;

    // Use this for initialization
    void Awake() {
        sr = GetComponent<SpriteRenderer>();
        transform.localScale = Vector3.one * radius;
        baseColor = sr.color;
    }

    void Start() {
        timeLeft = lifespan;
        Events.instance.Raise(new CameraShakeEvent(1, .25f, false));
    }

    // Update is called once per frame
    void Update() {
        timeLeft -= Time.deltaTime;

        float percentage = timeLeft / lifespan;
        // Scale is rebuilt from radius every frame, so a radius set after spawning takes effect;
        // with a quarter of lifespan left, scale factor and alpha are 0.25.
        transform.localScale = Vector3.one * radius * percentage;
        baseColor.a = percentage;
        sr.color = baseColor;

        if (timeLeft <= 0) {
            Destroy(gameObject);
        }
    }
}
