using UnityEngine;

/// <summary>
/// Flies at a set velocity and damages the first solid collider it enters that is not its
/// shooter's; it is destroyed on that hit or after Lifetime seconds.
/// </summary>
public class Bullet : MonoBehaviour
{
    public float Damage = 10f;
    public float Lifetime = 3f;

    private Transform _shooter;
    private bool _hasHit = false;

    public void Fire(Transform shooter, float speed, Vector2 direction)
    {
        _shooter = shooter;
        GetComponent<Rigidbody2D>().velocity = direction.normalized * speed;
        Destroy(gameObject, Lifetime);
    }

    void OnTriggerEnter2D(Collider2D col)
    {
        // Destroy waits for the end of the frame, so a second hit in the same frame is ignored.
        if (_hasHit || col.isTrigger || col.transform == _shooter)
        {
            return;
        }
        _hasHit = true;
        Health health = col.GetComponent<Health>();
        if (health != null)
        {
            health.TakeDamage(Damage, _shooter);
        }
        Destroy(gameObject);
    }
}
