/*
 * Moves a top-down 2D character from the keyboard axes, turns its body toward the mouse, and
 * spawns dust with a footstep sound while it moves. Update turns input into moveVelocity, and
 * FixedUpdate applies it through the Rigidbody2D; while DialogueSystem.isDialogue is set, input,
 * aiming and dust are skipped.
 */
using UnityEngine;

public class CutscenePlayerController : MonoBehaviour
{
    private Rigidbody2D rb;
    private Vector2 moveInput;
    private Vector2 moveVelocity;
    public float speed;
    public GameObject body;
    public float offset;
    public Camera cam;

    [Header("Пыль")]
    public GameObject dustPrefab;
    public Transform dustTransform;
    public float dustInterval = 0.5f;
    private float _dustTimer;

    [Header("Звуки")]
    public AudioSource audioSource;
    public AudioClip[] footsteps;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        if (DialogueSystem.isDialogue)
        {
            // Zeroing keeps FixedUpdate from carrying on with the last velocity during dialogue.
            moveVelocity = Vector2.zero;
        }
        if (DialogueSystem.isDialogue) return;

        moveInput = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        // Normalizing keeps diagonals at the same speed: (1,1) has length about 1.41 and becomes
        // length 1.
        moveVelocity = moveInput.normalized * speed;

        Vector3 difference = cam.ScreenToWorldPoint(Input.mousePosition) - body.transform.position;
        float rotZ = Mathf.Atan2(difference.y, difference.x) * Mathf.Rad2Deg;
        body.transform.rotation = Quaternion.Euler(0f, 0f, rotZ + offset);
       
        if (moveInput != Vector2.zero && dustPrefab != null && dustTransform != null)
        {
            // The timer starts at zero and only counts down while there is input, so the first
            // dust appears on the first moving frame.
            _dustTimer -= Time.deltaTime;
            if (_dustTimer <= 0)
            {
                PlaySound();
                GameObject dust = Instantiate(dustPrefab, dustTransform.position, Quaternion.identity);
                dust.transform.rotation = body.transform.rotation;
                _dustTimer = dustInterval;
            }
        }
    }
    public void FixedUpdate()
    {
        // Двигаем персонажа через Rigidbody2D
        rb.MovePosition(rb.position + moveVelocity * Time.fixedDeltaTime);
    }

    private void PlaySound()
    {
        // The integer Random.Range excludes its maximum, so the index runs from 0 to Length minus
        // 1.
        audioSource.PlayOneShot(footsteps[Random.Range(0, footsteps.Length)]);
    }
}
