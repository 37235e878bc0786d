/*
 * Moves and aims the player from keyboard and mouse input. Update reads input, turns the body
 * toward the cursor and paces dust and footstep sounds. FixedUpdate applies the velocity Update
 * stored. In bot state both methods return early.
 */
using UnityEngine;

public class PlayerMoovement : MonoBehaviour
{
    private Rigidbody2D rb;
    private Vector2 moveInput;
    private Vector2 moveVelocity;

    public float speed;
    public GameObject body;
    public float offset;

    public Camera cam;

    PlayerStateManager psm;

    [Header("Пыль")]
    public GameObject dustPrefab;        // Префаб пыли
    public Transform dustTransform;
    public float dustInterval = 0.5f;    // Интервал между спавнами пыли при движении
    private float _dustTimer = 0f;

    [Header("Звуки")]
    public AudioSource audioSource; // Компонент для воспроизведения звуков
    public AudioClip[] footsteps; // Массив звуков шагов

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        psm = GetComponent<PlayerStateManager>();
    }

    void Update()
    {
        if (psm.state == PlayerStateManager.State.bot)
        {
            return;
        }
        moveInput = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        // Normalizing keeps diagonal speed equal to straight speed; input (1, 1) becomes about
        // (0.707, 0.707) times speed.
        moveVelocity = moveInput.normalized * speed;

        Vector3 lookDir = cam.ScreenToWorldPoint(Input.mousePosition) - body.transform.position;   //Поворачиваем Игрока
        // Atan2 gives the angle from the body to the cursor in degrees; for example, a cursor
        // straight above gives 90, and offset is then added.
        float angle = Mathf.Atan2(lookDir.y, lookDir.x) * Mathf.Rad2Deg;
        body.transform.rotation = Quaternion.Euler(0, 0, angle + offset);

        if (moveInput != Vector2.zero && dustPrefab != null && dustTransform != null) // Спавн пыли
        {
            // The timer starts at 0, so the first moving frame spawns dust and plays a step at
            // once, then waits dustInterval. It is not reset when movement stops.
            _dustTimer -= Time.deltaTime;
            if (_dustTimer <= 0f)
            {
                PlaySound();
                GameObject go = Instantiate(dustPrefab, dustTransform.position, Quaternion.identity);
                go.transform.rotation = body.transform.rotation;
                
                _dustTimer = dustInterval;
            }
        }

        
    }

    public void FixedUpdate()
    {
        if (psm.state == PlayerStateManager.State.bot)
        {
            return;
        }
        // moveVelocity is set in Update and used here at the physics step; MovePosition advances
        // it by one fixed timestep.
        rb.MovePosition(rb.position + moveVelocity * Time.fixedDeltaTime);
    }

    void PlaySound()
    {
        // Воспроизводим случайный шаг
        audioSource.PlayOneShot(footsteps[Random.Range(0, footsteps.Length)]);
    }
}
