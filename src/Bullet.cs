/*
 * Once Init is called, moves at a constant speed along the given direction. It destroys itself on
 * entering a Let or Enemy trigger, ignoring objects named VisionTrigger.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
public class Bullet : MonoBehaviour
{
    public float speed;
    private Rigidbody2D rb;
    public LayerMask colliderLayer;
    public void Init(Vector2 direction) {
        rb = GetComponent<Rigidbody2D>();
        // Normalizing makes speed the sole magnitude; e.g. direction (3, 4) with speed 10 gives
        // velocity (6, 8).
        rb.linearVelocity = direction.normalized * speed;
    }
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Если это датчик зрения, пуля его проигнорит
        if (other.gameObject.name == "VisionTrigger")
        {
            return;
        }
        if (other.CompareTag("Let")
        || other.CompareTag("Enemy"))
        {
            Destroy(gameObject);
        }
    }
}
