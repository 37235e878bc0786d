/*
 * Tracks the player's hit points on a spawned health bar and counts the player in GameManager's
 * unitsCount. Damage only lowers health, and Update triggers Death on a later frame. If the player
 * was not already in bot state, Death switches it to bot and hands control to the SpiritForm
 * object. It moves that object here, turns on its body, collider, component and trail, and points
 * the camera at it. Death then spawns effects, hides the ammo UI and destroys the player.
 */
using UnityEngine;
using TMPro;
using N.Fridman.CameraFollow.Scripts;

public class PlayerHealthSystem : MonoBehaviour
{
    public int health; // Текущее здоровье
    private int maxHealth; // Максимальное здоровье
    [SerializeField] private GameObject healthBarPrefab;
    [SerializeField] private Vector3 healthBarOffset = new Vector3(0, 1.5f, 0);
    PlayerStateManager psm;
    private bool isDead;
    private HealthBar healthBar;
    private GameManager gm;
    public GameObject deadBody; // Кровавый труп
    public GameObject bloodBlastEffect;   // Префаб эффекта взрыва крови

    public TMP_Text bulletCountText;
    public GameObject reloadImage;

    void Start()
    {
        psm = GetComponent<PlayerStateManager>();
        gm = FindAnyObjectByType<GameManager>();
        // Paired with the decrement in Death; GameManager calls Lose when this reaches zero.
        gm.unitsCount++;
        maxHealth = health;
        GameObject hb = Instantiate(healthBarPrefab);
        healthBar = hb.GetComponent<HealthBar>();
        healthBar.Init(transform, healthBarOffset);
        healthBar.SetFill(health, maxHealth);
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
        health -= damage; // Уменьшаем HP
        // Health is not clamped, so any drop to zero or below is caught by Update's check.
        healthBar.SetFill(health, maxHealth);
    }

    void Death()
    {
        isDead = true;
        if (healthBar != null)
        {
            Destroy(healthBar.gameObject);
        }

        // Skips the spirit handover for a player already in bot state, while still doing the rest
        // of the death handling.
        if (psm.state != PlayerStateManager.State.bot)
        {
            psm.state = PlayerStateManager.State.bot;
            SpiritForm sb = FindAnyObjectByType<SpiritForm>();
            Debug.Log(sb);
            sb.transform.position = transform.position;
            sb.body.SetActive(true);
            sb.GetComponent<Collider2D>().enabled = true;
            sb.enabled = true;
            FindAnyObjectByType<CameraFollow2D>().playerTransform = sb.transform;
            sb.isSpiritForm = true;
            sb.GetComponent<TrailRenderer>().enabled = true;
        }
        gm.unitsCount--;
        // The corpse takes the rotation of the body child, which PlayerMoovement turns toward the
        // mouse, so it faces the way the player was looking.
        GameObject body = GetComponent<PlayerMoovement>().body;
        Instantiate(bloodBlastEffect, transform.position, Quaternion.identity);
        Instantiate(deadBody, transform.position, body.transform.rotation);
        reloadImage.SetActive(false);
        bulletCountText.gameObject.SetActive(false);
        Destroy(gameObject);
    }
}
