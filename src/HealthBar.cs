using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A health bar that hangs over its unit or enemy and shows current health as its fill.
/// </summary>
public class HealthBar : MonoBehaviour
{
    public Image fill; // Заполнение полоски
    private Transform target;
    private Vector3 offset;

    public void Init(Transform target, Vector3 offset)
    {
        this.target = target;
        this.offset = offset;
    }

    public void SetFill(int current, int max)
    {
        fill.fillAmount = (float)current / max;
    }

    void LateUpdate()
    {
        // Следуем за целью после того, как она подвинулась
        if (target != null)
        {
            transform.position = target.position + offset;
        }
    }
}
