/*
 * Tracks an enemy's hit points, shows them on a separately spawned health bar, and counts the
 * enemy in the shared GameManager tally. Start must run before TakeDamage, because it sets
 * maxHealth and creates the bar. Damage only lowers health. The death check runs in Update on a
 * later frame: it spawns the corpse and blood effect, lowers the tally and destroys the enemy.
 */
using UnityEngine;

public class EnemyHealthSustem : MonoBehaviour
{
    public int health; // Текущее здоровье
    private int maxHealth; // Максимальное здоровье
    [SerializeField] private GameObject healthBarPrefab;
    [SerializeField] private Vector3 healthBarOffset = new Vector3(0, 1.5f, 0);
    /// <summary>
    /// Set once by Death, so a dead enemy is not processed again on the frame before it is
    /// destroyed.
    /// </summary>
    private bool isDead; // Мертв ли враг
    private HealthBar healthBar;
    private GameManager gm;
    private BotActions2D botActions; // Для управления ИИ
    public GameObject deadBody;            // Префаб тела при смерти
    public GameObject bloodBlastEffect;   // Префаб эффекта взрыва крови



    void Start()
    {
        gm = FindAnyObjectByType<GameManager>();
        gm.enemyCount++;
        // The starting inspector value becomes the maximum, so the bar starts full; for example,
        // 100 gives SetFill(100, 100).
        maxHealth = health;
        GameObject hb = Instantiate(healthBarPrefab);
        healthBar = hb.GetComponent<HealthBar>();
        healthBar.Init(transform, healthBarOffset);
        healthBar.SetFill(health, maxHealth);
        // May be null when the enemy has no AI component; TakeDamage checks for that.
        botActions = GetComponent<BotActions2D>(); // Получаем ИИ бота
    }

    void Update()
    {
        if (health <= 0 && !isDead)
        {
            Death();
        }
    }

    public void TakeDamage(int damage)
    {
        // Health is not clamped and can go below zero; for example, 30 health and 50 damage leaves
        // -20, which Update's <= 0 check still treats as dead.
        health -= damage; // Уменьшаем HP
        healthBar.SetFill(health, maxHealth);
        Debug.Log($"💥 Враг получил {damage} урона! Осталось HP: {health}");

        // Проверяем, есть ли ИИ и жив ли враг
        if (botActions != null && !isDead)
        {
            botActions.ReactToDamage();
            Debug.Log("👀 Бот должен отреагировать на урон!");
        }
        else
        {
            if (botActions == null) Debug.LogWarning("❌ BotActions2D не найден на враге!");
            if (isDead) Debug.LogWarning("❌ Враг мёртв!");
        }
    }

    void Death()
    {
        isDead = true;
        if (healthBar != null)
        {
            Destroy(healthBar.gameObject);
        }
        Instantiate(deadBody, transform.position, transform.rotation);
        Instantiate(bloodBlastEffect, transform.position, Quaternion.identity);
        // Balances the increment in Start, so GameManager sees zero once every registered enemy
        // has died.
        gm.enemyCount--;
        Destroy(gameObject);
    }
}
