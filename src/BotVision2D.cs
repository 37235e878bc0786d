/*
 * Gives a 2D bot a cone of vision. Every checkInterval seconds, Update calls FindVisibleTargets,
 * which gathers colliders within viewRadius and keeps those tagged targetTag whose position lies
 * inside the cone around GetForwardDirection. It then raycasts against obstacleMask to drop any
 * target that is blocked. The result is stored in visibleTargets, which the public query methods
 * read. Detection and loss events come from comparing each pass's set with the previous pass's set
 * held in previousTargets, while the gizmo methods draw the same radius, cone and hits in the
 * editor.
 */
using UnityEngine;
using System.Collections.Generic;

public class BotVision2D : MonoBehaviour
{
    [Header("Настройки зрения")]
    [SerializeField] private float viewRadius = 5f;
    /// <summary>
    /// This is the full width of the cone in degrees, and targets are accepted up to half of it on
    /// each side of forward.
    /// </summary>
    [SerializeField] private float viewAngle = 90f; // Общий угол обзора
    [SerializeField] private LayerMask obstacleMask;
    [SerializeField] private string targetTag = "Player";
    [SerializeField] private float checkInterval = 0.1f;

    [Header("Направление бота")]
    [SerializeField] public ForwardDirection forwardDirection; // Используем объявленный enum
    public enum ForwardDirection { Right, Up, Left, Down, Custom } // Custom — свой вектор

    [Header("Отладка")]
    [SerializeField] private bool showDebugGizmos = true;
    [SerializeField] private bool showRaycasts = true;

    public List<Transform> visibleTargets = new List<Transform>();
    private Transform botTransform;
    /// <summary>
    /// It starts at zero, so the first check runs on the first Update that is not paused.
    /// </summary>
    private float nextCheckTime;
    /// <summary>
    /// Holds the targets seen on the last pass; comparing it with the new pass raises
    /// OnTargetDetected and OnTargetLost only when the set changes.
    /// </summary>
    private HashSet<Transform> previousTargets = new HashSet<Transform>();

    public System.Action<Transform> OnTargetDetected;
    public System.Action<Transform> OnTargetLost;

    public PlayerStateManager psm;
    [Header("Свой вектор (если выбран Custom)")]
    [SerializeField] private Vector2 customForward = Vector2.right;


    void Start()
    {
        // This may be null, in which case the menu pause in Update never applies.
        psm = GetComponent<PlayerStateManager>();
        botTransform = transform;
    }

    void Update()
    {
        // While in the Menu state no checks run, so visibleTargets keeps its last contents and no
        // events fire.
        if (psm != null && psm.state == PlayerStateManager.State.Menu)
        {
            return;
        }
        if (Time.time >= nextCheckTime)
        {
            FindVisibleTargets();
            nextCheckTime = Time.time + checkInterval;
        }
    }

    Vector2 GetForwardDirection()
    {
        switch (forwardDirection)
        {
            case ForwardDirection.Right: return transform.right;
            case ForwardDirection.Up: return transform.up;
            case ForwardDirection.Left: return -transform.right;
            case ForwardDirection.Down: return -transform.up;
            // Unlike the other cases, this vector is in world space and does not turn with the
            // object's rotation.
            case ForwardDirection.Custom: return customForward.normalized;
            default: return transform.right;
        }
    }

    void FindVisibleTargets()
    {
        HashSet<Transform> currentTargets = new HashSet<Transform>();
        visibleTargets.Clear();

        // No layer mask is passed, so colliders on every layer are returned and filtering is done
        // by tag below.
        Collider2D[] targetsInRadius = Physics2D.OverlapCircleAll(
            botTransform.position, viewRadius);

        if (targetsInRadius.Length == 0)
        {
            // An empty circle still has to report every previously seen target as lost, and then
            // forgets them so they are reported once.
            CheckLostTargets(currentTargets);
            previousTargets = currentTargets;
            return;
        }

        // Получаем мировое направление "вперед"
        Vector2 forward = GetForwardDirection();
        Vector2 botPosition = botTransform.position;


        foreach (Collider2D target in targetsInRadius)
        {
            if (!target.CompareTag(targetTag)) continue;



            Transform targetTransform = target.transform;
            Vector2 targetPosition = targetTransform.position;

            float distanceToTarget = Vector2.Distance(botPosition, targetPosition);
            // The circle test matched the collider's shape, but this check uses the transform's
            // pivot, so a large collider touching the circle with its pivot outside is skipped.
            if (distanceToTarget > viewRadius) continue;

            // Вектор к цели
            Vector2 directionToTarget = (targetPosition - botPosition).normalized;

            // Угол между направлением "вперед" и направлением к цели
            float angleToTarget = Vector2.Angle(forward, directionToTarget);

            // Проверяем, находится ли цель в пределах угла обзора
            if (angleToTarget <= viewAngle / 2)
            {
                // Проверяем препятствия
                if (!HasObstacleBetween(botPosition, targetPosition, distanceToTarget))
                {
                    // Reached only when the unsigned angle from Vector2.Angle (0 to 180) is within
                    // half of viewAngle: with viewAngle 90, a target at 45 degrees from forward
                    // passes and one at 46 does not.
                    visibleTargets.Add(targetTransform);
                    currentTargets.Add(targetTransform);

                    if (!previousTargets.Contains(targetTransform))
                    {
                        // Fires only for targets absent from the previous pass, so a target that
                        // stays visible is not reported again.
                        OnTargetDetected?.Invoke(targetTransform);
                    }
                }
            }
        }

        CheckLostTargets(currentTargets);
        // The new set replaces the old one, so lost targets are forgotten and can be detected
        // again later.
        previousTargets = currentTargets;
    }

    void CheckLostTargets(HashSet<Transform> currentTargets)
    {
        foreach (Transform previousTarget in previousTargets)
        {
            if (!currentTargets.Contains(previousTarget))
            {
                // Raised once per target, because the caller then replaces previousTargets with a
                // set that lacks it.
                OnTargetLost?.Invoke(previousTarget);
            }
        }
    }

    bool HasObstacleBetween(Vector2 start, Vector2 end, float distance)
    {
        Vector2 direction = (end - start).normalized;

        // The ray is capped at the target's distance, so obstacles behind the target do not block
        // it.
        RaycastHit2D hit = Physics2D.Raycast(start, direction, distance, obstacleMask);

        if (hit.collider != null)
        {
            if (showRaycasts)
                Debug.DrawLine(start, hit.point, Color.red, checkInterval);
            return true;
        }

        if (showRaycasts)
            Debug.DrawLine(start, end, Color.green, checkInterval);
        return false;
    }

    // --- Методы для внешнего использования ---

    public bool IsTargetVisible(Transform target)
    {
        // Reflects only the latest pass, not the current frame.
        return visibleTargets.Contains(target);
    }

    public Transform GetClosestTarget()
    {
        if (visibleTargets.Count == 0) return null;

        Transform closest = null;
        float minDistance = Mathf.Infinity;

        foreach (var target in visibleTargets)
        {
            float distance = Vector2.Distance(botTransform.position, target.position);
            // The strict comparison keeps the earlier target in visibleTargets when two are
            // equally close.
            if (distance < minDistance)
            {
                minDistance = distance;
                closest = target;
            }
        }

        return closest;
    }

    public Transform GetRandomTarget()
    {
        if (visibleTargets.Count == 0) return null;

        // The integer overload excludes the upper bound, so the index runs from 0 to Count - 1.
        int randomIndex = Random.Range(0, visibleTargets.Count);
        return visibleTargets[randomIndex];
    }

    // --- Гизмо для визуализации зоны обзора ---

    void OnDrawGizmos()
    {
        if (!showDebugGizmos) return;

        // Gizmos can be drawn in the editor before Start has run, so the transform is taken here.
        if (botTransform == null)
            botTransform = transform;

        // Основной радиус
        Gizmos.color = new Color(1, 1, 0, 0.3f);
        Gizmos.DrawWireSphere(botTransform.position, viewRadius);

        // Получаем направление "вперед"
        Vector2 forward = GetForwardDirection();
        Vector3 forwardV3 = new Vector3(forward.x, forward.y, 0);

        // Границы угла обзора
        Vector3 leftBoundary = Quaternion.Euler(0, 0, -viewAngle / 2) * forwardV3;
        Vector3 rightBoundary = Quaternion.Euler(0, 0, viewAngle / 2) * forwardV3;

        // Рисуем сектор обзора
        DrawSolidArc(botTransform.position, forward, viewAngle, viewRadius);

        // Рисуем границы угла
        Gizmos.color = Color.cyan;
        Gizmos.DrawRay(botTransform.position, leftBoundary * viewRadius);
        Gizmos.DrawRay(botTransform.position, rightBoundary * viewRadius);

        // Рисуем направление "вперед"
        Gizmos.color = Color.red;
        Gizmos.DrawRay(botTransform.position, forwardV3 * (viewRadius * 0.5f));

        // Рисуем видимые цели
        if (visibleTargets != null)
        {
            Gizmos.color = Color.green;
            foreach (var target in visibleTargets)
            {
                if (target != null)
                    Gizmos.DrawSphere(target.position, 0.3f);
            }
        }
    }

    void DrawSolidArc(Vector2 center, Vector2 direction, float angle, float radius)
    {
        int segments = 20;
        // With viewAngle 90 each step is 4.5 degrees, so the points run from -45 to +45 degrees in
        // 21 positions.
        float angleStep = angle / segments;

        Gizmos.color = new Color(1, 1, 0, 0.1f);
        Vector2 previousPoint = center;

        for (int i = 0; i <= segments; i++)
        {
            float currentAngle = -angle / 2 + i * angleStep;
            Vector2 currentDir = Quaternion.Euler(0, 0, currentAngle) * direction;
            Vector2 currentPoint = center + currentDir * radius;

            // The first point has no predecessor on the arc, since previousPoint is still the
            // center. Drawing therefore starts at the second point and adds one arc chord and one
            // spoke from the center at each step.
            if (i > 0)
            {
                Gizmos.DrawLine(previousPoint, currentPoint);
                Gizmos.DrawLine(center, currentPoint);
            }

            previousPoint = currentPoint;
        }
    }
}
