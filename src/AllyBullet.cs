using UnityEngine;

/// <summary>
/// A bullet of the player's side: it deals its damage to the enemy it hits.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class AllyBullet : MonoBehaviour
{
    public float speed;
    private int damage;

    public void Init(Vector2 direction)
    {
        GetComponent<Rigidbody2D>().linearVelocity = direction.normalized * speed;
    }

    public void SetDamage(int damage)
    {
        this.damage = damage;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // Датчик зрения пулю не останавливает
        if (other.gameObject.name == "VisionTrigger")
        {
            return;
        }
        if (other.CompareTag("Enemy"))
        {
            other.GetComponent<EnemyHealthSustem>().TakeDamage(damage);
            Destroy(gameObject);
        }
        else if (other.CompareTag("Let"))
        {
            Destroy(gameObject);
        }
    }
}
