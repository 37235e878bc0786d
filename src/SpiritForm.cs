using UnityEngine;

/// <summary>
/// The player's spirit: it waits switched off until the steered unit dies, then PlayerHealthSystem
/// hands it control and it moves by the player's input.
/// </summary>
public class SpiritForm : MonoBehaviour
{
    public GameObject body;
    public bool isSpiritForm;
    public float speed;
    private Rigidbody2D rb;
    private Vector2 moveVelocity;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    void Update()
    {
        if (!isSpiritForm) return;
        Vector2 moveInput = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
        moveVelocity = moveInput.normalized * speed;
    }

    void FixedUpdate()
    {
        if (!isSpiritForm) return;
        rb.MovePosition(rb.position + moveVelocity * Time.fixedDeltaTime);
    }
}
