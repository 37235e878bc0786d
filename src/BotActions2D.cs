/*
 * Drives a 2D Rigidbody bot each frame by picking one behaviour in priority order: escaping when
 * stuck, a pause after damage it cannot explain, a spinning search, chasing the nearest target
 * that BotVision2D reports within chaseDistance, or patrolling. Patrol targets come first from a
 * remembered player position, then from a snapshot of the patrolPoints transforms taken at Start,
 * and otherwise from random nearby spots checked with physics overlaps and raycasts. Every
 * behaviour acts by setting rb.linearVelocity and rotating the transform so that the configured
 * forward axis faces the movement. Start must run before Update, since it resolves the Rigidbody,
 * the forward axis and the first patrol target. The public ReactToDamage starts the
 * pause-and-search sequence.
 */
using System.Collections.Generic;
using UnityEngine;

public class BotActions2D : MonoBehaviour
{
    /// <summary>
    /// Chase speed in units per second; patrol uses half of it, so the default 3 gives 1.5 while
    /// patrolling.
    /// </summary>
    [Header("Движение")][SerializeField] private float moveSpeed = 3f;
    /// <summary>
    /// Used as a per-second Slerp factor in RotateBotSimple, not as degrees per second.
    /// </summary>
    [SerializeField] private float rotationSpeed = 5f;

    [Header("Преследование")][SerializeField] private float chaseDistance = 8f;
    /// <summary>
    /// Applies only while chasing with stopWhenReached set; inside this range the bot holds still
    /// instead of pressing into the target.
    /// </summary>
    [SerializeField] private float stopDistance = 1.5f;
    [SerializeField] private bool stopWhenReached = true;

    /// <summary>
    /// Patrol points are used only if this is set and the list is non-empty at Start; otherwise
    /// patrol uses random points around the bot.
    /// </summary>
    [SerializeField] private bool usePatrolPoints;
    /// <summary>
    /// Radius of the circle around the bot's current position in which random patrol points are
    /// sampled.
    /// </summary>
    [Header("Патрулирование")][SerializeField] private float patrolRadius = 3f;
    [SerializeField] private float waitTime = 2f;

    [Header("Точки патрулирования")][SerializeField] private List<Transform> patrolPoints = new();
    [SerializeField] private bool loopPatrolPoints = true;
    [SerializeField] private bool randomizePatrolPoints;
    /// <summary>
    /// Pause at every reached patrol target, including random points and the remembered player
    /// position.
    /// </summary>
    [SerializeField] private float waitAtPointTime = 2f;

    [Header("Состояние")][SerializeField] private bool isActive = true;

    [Header("Реакция на урон")][SerializeField] private bool reactToDamage = true;
    [SerializeField] private float reactionDelay = 0.5f;
    [SerializeField] private float searchDuration = 3f;
    /// <summary>
    /// Degrees per second for both the search sweep angle and the RotateTowards step limit; at 360
    /// with a 3-second search the bot turns about three full circles.
    /// </summary>
    [SerializeField] private float rotationSpeedReaction = 360f;

    [Header("Проверка точек патрулирования")][SerializeField] private bool checkPatrolPoints = true;
    /// <summary>
    /// A candidate point is rejected if any obstacleMask collider overlaps a circle of this radius
    /// around it.
    /// </summary>
    [SerializeField] private float checkRadius = 0.3f;
    /// <summary>
    /// The value -1 selects every layer.
    /// </summary>
    [SerializeField] private LayerMask obstacleMask = -1;
    /// <summary>
    /// Samples per pass in FindValidPointWithVisibility; there are two passes, so 10 means up to 20
    /// samples.
    /// </summary>
    [SerializeField] private int maxAttempts = 10;

    [Header("Освобождение от застревания")]
    [SerializeField] private bool enableStuckDetection = true;
    [SerializeField] private float stuckCheckInterval = 0.5f;
    /// <summary>
    /// Minimum distance the bot must cover between checks while its speed is above 0.1 to count as
    /// moving freely.
    /// </summary>
    [SerializeField] private float stuckThreshold = 0.3f;
    [SerializeField] private float stuckEscapeDuration = 2f;
    /// <summary>
    /// Multiplied by 1.5 in HandleEscape, so the default 1 gives 1.5 units per second.
    /// </summary>
    [SerializeField] private float stuckEscapeSpeed = 1f;
    /// <summary>
    /// Used for the eight escape-direction probes and the blocked-facing test that ends an escape.
    /// </summary>
    [SerializeField] private LayerMask obstacleAvoidMask = -1;

    [Header("Запоминание позиции игрока")]
    [SerializeField] private bool rememberPlayerPosition = true;
    /// <summary>
    /// The countdown starts only once the player is no longer visible within chaseDistance; each
    /// sighting resets it to the full value.
    /// </summary>
    [SerializeField] private float rememberDuration = 5f;
    [SerializeField] private bool useRememberedAsPatrolTarget = true;

    private BotVision2D vision;
    private Transform currentTarget;
    private Rigidbody2D rb;
    private Vector2 patrolTarget;
    private float waitTimer;
    private bool isWaiting;
    /// <summary>
    /// Which local axis counts as the bot's front, stored as one of the four unit vectors and
    /// compared by equality in the rotation helpers; it does not change as the bot turns.
    /// </summary>
    private Vector2 forwardDirection;

    private int currentPatrolIndex;
    private bool isUsingPatrolPoints;
    /// <summary>
    /// World positions copied from patrolPoints at Start; moving those transforms later does not
    /// change the route, and null entries are skipped, so this count can be lower than
    /// PatrolPointsCount.
    /// </summary>
    private List<Vector2> patrolPointPositions = new();

    private bool isReacting;
    private float reactionTimer;
    private float searchTimer;
    private bool isSearching;
    /// <summary>
    /// Search sweep angle in degrees, restarted at 0 for each search and wrapped back below 360.
    /// </summary>
    private float currentRotationAngle;
    private bool hasFoundTarget;

    private bool isStuck;
    /// <summary>
    /// Accumulates stuckCheckInterval for each consecutive check in which the bot barely moved.
    /// </summary>
    private float stuckTimer;
    private float stuckCheckTimer;
    private Vector2 lastPosition;
    private Vector2 escapeDirection;
    private float escapeTimer;
    private bool isEscaping;
    private float escapeAngle;

    private Vector2 rememberedPlayerPosition = Vector2.zero;
    private float rememberTimer;
    private bool hasRememberedPosition;
    /// <summary>
    /// Marks that patrolTarget already holds the remembered position, so Update does not reassign
    /// it every frame.
    /// </summary>
    private bool isGoingToRememberedPosition;

    [Header("Пыль")][SerializeField] public GameObject dustPrefab;
    public float dustInterval = 0.5f;
    public Transform dustTransform;
    private float _dustTimer;
    /// <summary>
    /// Only its Dead state is read; it stops all behaviour.
    /// </summary>
    private PlayerStateManager psm;

    [Header("Звуки")]
    public AudioSource audioSource;
    public AudioClip[] footsteps;

    public bool IsChasing { get; private set; }
    public Transform CurrentTarget => currentTarget;
    /// <summary>
    /// Returns zero until Start has assigned the Rigidbody.
    /// </summary>
    public Vector2 CurrentVelocity => rb != null ? rb.linearVelocity : Vector2.zero;
    public bool HasPatrolPoints => patrolPoints.Count > 0;
    public int CurrentPatrolIndex => currentPatrolIndex;
    public int PatrolPointsCount => patrolPoints.Count;
    /// <summary>
    /// True through both the post-damage pause and the search that follows it.
    /// </summary>
    public bool IsReacting => isReacting || isSearching;

    private void Start()
    {
        vision = GetComponent<BotVision2D>();
        rb = GetComponent<Rigidbody2D>();
        psm = GetComponent<PlayerStateManager>();

        // Added at runtime if missing, because every behaviour moves the bot through
        // rb.linearVelocity.
        if (rb == null) rb = gameObject.AddComponent<Rigidbody2D>();

        // No gravity and no damping, so the bot stays on the plane and keeps exactly the velocity
        // a behaviour sets until another one sets it.
        rb.gravityScale = 0;
        rb.linearDamping = 0;
        rb.angularDamping = 0;

        if (vision != null)
        {
            // Custom has no vector of its own here and is treated like Right.
            switch (vision.forwardDirection)
            {
                case BotVision2D.ForwardDirection.Right:
                    forwardDirection = Vector2.right;
                    break;
                case BotVision2D.ForwardDirection.Up:
                    forwardDirection = Vector2.up;
                    break;
                case BotVision2D.ForwardDirection.Left:
                    forwardDirection = Vector2.left;
                    break;
                case BotVision2D.ForwardDirection.Down:
                    forwardDirection = Vector2.down;
                    break;
                case BotVision2D.ForwardDirection.Custom:
                    forwardDirection = Vector2.right;
                    break;
            }
        }
        else
        {
            forwardDirection = Vector2.right;
        }

        // Seeds the stuck check so that its first measurement is taken from the spawn position.
        lastPosition = transform.position;
        // The points must be copied before SetNextPatrolTarget reads them.
        InitializePatrolPoints();
        SetNextPatrolTarget();
    }

    private void Update()
    {
        // A dead bot skips everything below, and nothing here changes its velocity or rotation.
        if (psm != null && psm.state == PlayerStateManager.State.Dead) return;

        // Dust and a footstep play every dustInterval seconds while speed exceeds 0.1. This runs
        // before the isActive check, so an inactive bot stops producing them once its velocity has
        // been zeroed.
        if (IsMoving())
        {
            _dustTimer -= Time.deltaTime;
            if (_dustTimer <= 0f)
            {
                PlaySound();
                var go = Instantiate(dustPrefab, dustTransform.position, Quaternion.identity);
                // The dust takes the bot's rotation rather than the prefab's own.
                go.transform.rotation = transform.rotation;
                _dustTimer = dustInterval;
            }
        }

        if (!isActive)
        {
            rb.linearVelocity = Vector2.zero;
            return;
        }

        // Memory and stuck detection update before the branches below, so the chosen behaviour
        // sees this frame's values.
        UpdateRememberedPosition();

        CheckStuck();

        // Each branch returns, so only one behaviour drives the Rigidbody per frame: escape, then
        // damage reaction, then search, then chase or patrol.
        if (isEscaping)
        {
            HandleEscape();
            return;
        }

        if (isReacting)
        {
            HandleReaction();
            return;
        }

        if (isSearching)
        {
            HandleSearching();
            return;
        }

        Transform target = GetNearestTarget();

        // Only the nearest visible target is considered; if it lies beyond chaseDistance the bot
        // patrols even though that target is visible.
        if (target != null && Vector2.Distance(transform.position, target.position) <= chaseDistance)
        {
            ChaseTarget(target);
        }
        else
        {
            // After the player leaves range, the remembered spot replaces the patrol target once;
            // the flag stops this from repeating every frame.
            if (useRememberedAsPatrolTarget && hasRememberedPosition && !isGoingToRememberedPosition)
            {
                isGoingToRememberedPosition = true;
                patrolTarget = rememberedPlayerPosition;
                Debug.Log($"🧠 Иду к запомненной позиции игрока: {rememberedPlayerPosition}");
            }

            Patrol();
        }
    }

    private void UpdateRememberedPosition()
    {
        // Only a Player-tagged target is remembered. While it is in range its position is
        // refreshed every frame and isGoingToRememberedPosition is cleared, so the last sighting
        // becomes the target once the player is gone.
        if (!rememberPlayerPosition) return;

        Transform player = GetPlayerTarget();
        if (player != null && Vector2.Distance(transform.position, player.position) <= chaseDistance)
        {
            rememberedPlayerPosition = player.position;
            rememberTimer = rememberDuration;
            hasRememberedPosition = true;
            isGoingToRememberedPosition = false;

            Debug.Log($"👁️ Запомнена позиция игрока: {rememberedPlayerPosition}");
        }
        else if (hasRememberedPosition)
        {
            // With rememberDuration 5, memory lasts five seconds after the last sighting unless
            // Patrol reaches the spot and clears it first.
            rememberTimer -= Time.deltaTime;
            if (rememberTimer <= 0f)
            {
                // patrolTarget is left unchanged, so a bot already heading to the old spot keeps
                // going there and waits on arrival.
                hasRememberedPosition = false;
                isGoingToRememberedPosition = false;
                Debug.Log("🧠 Память о позиции игрока стёрлась");
            }
        }
    }

    private Transform GetPlayerTarget()
    {
        if (vision == null) return null;

        // Returns the first Player-tagged entry in the vision list, not the nearest one.
        foreach (Transform target in vision.visibleTargets)
        {
            if (target.CompareTag("Player"))
                return target;
        }

        return null;
    }

    private bool CanSeeAnyEnemy()
    {
        if (vision == null || vision.visibleTargets.Count == 0)
            return false;

        // This is the same test Update uses to start a chase: the nearest visible target of any
        // tag, within chaseDistance.
        Transform nearestTarget = GetNearestTarget();
        return nearestTarget != null && Vector2.Distance(transform.position, nearestTarget.position) <= chaseDistance;
    }

    private bool HasDirectVisibility(Vector2 targetPosition)
    {
        // With checks turned off, every point counts as visible, and IsPositionValid also accepts
        // every point.
        if (!checkPatrolPoints) return true;

        Vector2 start = transform.position;
        Vector2 direction = (targetPosition - start).normalized;
        float distance = Vector2.Distance(start, targetPosition);

        // Any collider on obstacleMask along the segment blocks the point. With the default mask
        // of -1 that includes every layer, the player's among them; the bot's own collider, which
        // holds the start, does not count.
        RaycastHit2D hit = System.Array.Find(Physics2D.RaycastAll(start, direction, distance, obstacleMask),
            h => h.collider.gameObject != gameObject);

        if (hit.collider != null)
            return false;

        return true;
    }

    private bool IsPositionValid(Vector2 position)
    {
        if (!checkPatrolPoints) return true;

        // Unlike the raycasts, this overlap does not exclude the bot's own collider.
        Collider2D hit = Physics2D.OverlapCircle(position, checkRadius, obstacleMask);
        if (hit != null)
            return false;

        return true;
    }

    private Vector2 FindValidPointWithVisibility()
    {
        // The first pass wants a free spot with a clear line from the bot; the second pass drops
        // the line-of-sight requirement.
        for (int i = 0; i < maxAttempts; i++)
        {
            // A sample of (0.5, -0.2) with patrolRadius 3 gives an offset of (1.5, -0.6) from the
            // bot.
            Vector2 randomDirection = Random.insideUnitCircle * patrolRadius;
            Vector2 candidatePoint = (Vector2)transform.position + randomDirection;

            if (IsPositionValid(candidatePoint) && HasDirectVisibility(candidatePoint))
                return candidatePoint;
        }

        for (int i = 0; i < maxAttempts; i++)
        {
            Vector2 randomDirection = Random.insideUnitCircle * patrolRadius;
            Vector2 candidatePoint = (Vector2)transform.position + randomDirection;

            if (IsPositionValid(candidatePoint))
                return candidatePoint;
        }

        Debug.LogWarning($"⚠️ Не найдена валидная точка за {maxAttempts} попыток! Использую текущую позицию.");
        // The bot's own position counts as reached at once in Patrol, so the bot waits
        // waitAtPointTime and then samples again.
        return transform.position;
    }

    private List<Vector2> GetVisiblePatrolPoints()
    {
        List<Vector2> visiblePoints = new List<Vector2>();

        foreach (Vector2 point in patrolPointPositions)
        {
            if (HasDirectVisibility(point))
            {
                visiblePoints.Add(point);
            }
        }

        return visiblePoints;
    }

    private Vector2 GetRandomVisiblePatrolPoint()
    {
        List<Vector2> visiblePoints = GetVisiblePatrolPoints();

        // Picks uniformly among points with a clear line from the bot; if none is clear, it picks
        // uniformly among all points, so callers must pass a non-empty list.
        if (visiblePoints.Count > 0)
        {
            int randomIndex = Random.Range(0, visiblePoints.Count);
            return visiblePoints[randomIndex];
        }

        int fallbackIndex = Random.Range(0, patrolPointPositions.Count);
        return patrolPointPositions[fallbackIndex];
    }

    private void CheckStuck()
    {
        if (!enableStuckDetection) return;

        // These phases never count toward being stuck, and the interval timer pauses while they
        // run.
        if (isEscaping || isReacting || isSearching) return;

        stuckCheckTimer += Time.deltaTime;

        if (stuckCheckTimer >= stuckCheckInterval)
        {
            stuckCheckTimer = 0f;

            float distanceMoved = Vector2.Distance(transform.position, lastPosition);

            // Stuck means trying to move (speed above 0.1) while covering less than stuckThreshold
            // since the last check; with the defaults, 0.1 units in half a second counts.
            if (distanceMoved < stuckThreshold && rb.linearVelocity.magnitude > 0.1f)
            {
                stuckTimer += stuckCheckInterval;

                // The 1-second limit is fixed in code: with a 0.5 interval, two consecutive
                // failing checks start an escape.
                if (stuckTimer >= 1f && !isStuck)
                {
                    isStuck = true;
                    StartEscape();
                    Debug.Log("🚧 Бот застрял! Начинаю освобождение.");
                }
            }
            else
            {
                stuckTimer = 0f;
                isStuck = false;
            }

            // The reference point moves only at each check, so distance is measured per interval.
            lastPosition = transform.position;
        }
    }

    private void StartEscape()
    {
        isEscaping = true;
        escapeTimer = stuckEscapeDuration;

        // Starts from a random heading and tests eight directions 45 degrees apart; a start of 100
        // tests 100, 145 and so on up to 415, which Cos and Sin treat as 55.
        escapeAngle = Random.Range(0f, 360f);

        for (int i = 0; i < 8; i++)
        {
            float testAngle = escapeAngle + (i * 45f);
            Vector2 testDirection = new Vector2(
                Mathf.Cos(testAngle * Mathf.Deg2Rad),
                Mathf.Sin(testAngle * Mathf.Deg2Rad)
            );

            // A direction counts as open if nothing on obstacleAvoidMask but the bot itself lies
            // within 1 unit.
            if (System.Array.Find(Physics2D.RaycastAll(transform.position, testDirection, 1f, obstacleAvoidMask),
                h => h.collider.gameObject != gameObject).collider == null)
            {
                escapeDirection = testDirection;
                escapeAngle = testAngle;
                return;
            }
        }

        // If all eight directions are blocked, the bot backs along the world axis opposite the
        // configured forward axis, which ignores its current rotation.
        escapeDirection = -forwardDirection;
    }

    private void HandleEscape()
    {
        escapeTimer -= Time.deltaTime;

        // Speed stays at 1.5 times stuckEscapeSpeed for the whole escape.
        rb.linearVelocity = escapeDirection * (stuckEscapeSpeed * 1.5f);

        if (escapeDirection != Vector2.zero)
        {
            RotateBotSimple(escapeDirection);
        }

        // The escape ends at the timeout, or as soon as the short ray along the bot's current
        // facing is clear, which can be the first frame if it already faces open space.
        if (escapeTimer <= 0f || !IsPositionBlocked())
        {
            isEscaping = false;
            isStuck = false;
            stuckTimer = 0f;

            // A fresh target is chosen. In sequential mode the current index is reused, not
            // advanced.
            if (useRememberedAsPatrolTarget && hasRememberedPosition)
            {
                patrolTarget = rememberedPlayerPosition;
                isGoingToRememberedPosition = true;
                Debug.Log($"🧠 После освобождения иду к запомненной позиции: {patrolTarget}");
            }
            else if (isUsingPatrolPoints && patrolPointPositions.Count > 0)
            {
                if (randomizePatrolPoints)
                    patrolTarget = GetRandomVisiblePatrolPoint();
                else
                    patrolTarget = patrolPointPositions[currentPatrolIndex];
            }
            else
            {
                patrolTarget = FindValidPointWithVisibility();
            }

            Debug.Log($"🔄 Освободился! Новая цель: {patrolTarget}");
        }
    }

    /// <summary>
    /// Uses the bot's current world facing, with a 0.5-unit ray that passes over the bot's own
    /// collider. Hits tagged Player or Enemy do not count as blocking.
    /// </summary>
    private bool IsPositionBlocked()
    {
        Vector2 currentForward = GetForwardDirection();
        RaycastHit2D hit = System.Array.Find(Physics2D.RaycastAll(transform.position, currentForward, 0.5f, obstacleAvoidMask),
            h => h.collider.gameObject != gameObject);

        if (hit.collider != null && !hit.collider.CompareTag("Player") && !hit.collider.CompareTag("Enemy"))
        {
            return true;
        }

        return false;
    }

    private void HandleReaction()
    {
        reactionTimer -= Time.deltaTime;
        // The bot stands still for reactionDelay seconds before it starts searching.
        rb.linearVelocity = Vector2.zero;

        if (reactionTimer <= 0f)
        {
            isReacting = false;

            // If a target is now in range, the sequence ends here and the next Update chases it
            // through the normal branch.
            if (CanSeeAnyEnemy())
            {
                Debug.Log("👀 Бот видит врага! Поиск отменён.");
                return;
            }

            isSearching = true;
            searchTimer = searchDuration;
            currentRotationAngle = 0f;
            hasFoundTarget = false;

            // Checking at once lets a target already in range end the search on the next frame.
            CheckForTargets();

            Debug.Log($"🔍 Бот начал поиск врага на {searchDuration} сек.");
        }
    }

    private void HandleSearching()
    {
        searchTimer -= Time.deltaTime;

        if (!hasFoundTarget)
        {
            CheckForTargets();
        }

        // CheckForTargets has also set currentTarget and IsChasing, so leaving the search lets
        // Update chase on the next frame.
        if (hasFoundTarget)
        {
            isSearching = false;
            Debug.Log("🎯 Бот нашёл врага и прекратил поиск!");
            return;
        }

        if (CanSeeAnyEnemy())
        {
            isSearching = false;
            Debug.Log("👀 Бот увидел врага во время поиска!");
            return;
        }

        // A remembered player spot ends the search and becomes the patrol target, unless the bot
        // was already heading there.
        if (useRememberedAsPatrolTarget && hasRememberedPosition && !isGoingToRememberedPosition)
        {
            isSearching = false;
            isGoingToRememberedPosition = true;
            patrolTarget = rememberedPlayerPosition;
            Debug.Log($"🧠 Во время поиска нашёл запомненную позицию: {rememberedPlayerPosition}");
            return;
        }

        if (searchTimer > 0f)
        {
            // At 360 degrees per second and 60 frames per second, the angle grows by 6 degrees per
            // frame.
            currentRotationAngle += rotationSpeedReaction * Time.deltaTime;

            if (currentRotationAngle > 360f)
                currentRotationAngle -= 360f;

            float angleToUse = currentRotationAngle;

            // Uses the same offsets as RotateBotSimple, so the configured forward axis, not always
            // local right, sweeps through the angle.
            if (forwardDirection == Vector2.up)
            {
                angleToUse = angleToUse - 90f;
            }
            else if (forwardDirection == Vector2.left)
            {
                angleToUse = angleToUse + 180f;
            }
            else if (forwardDirection == Vector2.down)
            {
                angleToUse = angleToUse + 90f;
            }

            Quaternion targetRotation = Quaternion.Euler(0f, 0f, angleToUse);
            // RotateTowards caps each step at the same rate, so the transform keeps pace with the
            // sweep angle.
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation,
                targetRotation,
                rotationSpeedReaction * Time.deltaTime
            );

            rb.linearVelocity = Vector2.zero;
        }
        else
        {
            isSearching = false;
            Debug.Log($"❌ Бот не нашёл врага за {searchDuration} сек. Возврат к патрулированию");
        }
    }

    private void CheckForTargets()
    {
        if (vision == null) return;

        // Uses the same range rule as CanSeeAnyEnemy, but also records the target and marks the
        // bot as chasing.
        Transform target = GetNearestTarget();

        if (target != null && Vector2.Distance(transform.position, target.position) <= chaseDistance)
        {
            hasFoundTarget = true;
            currentTarget = target;
            IsChasing = true;
            Debug.Log("🎯 Бот обнаружил врага во время поиска: " + target.name);
        }
    }

    public void ReactToDamage()
    {
        // Damage is ignored while a reaction, search or escape is already running, and when a
        // target is already in range.
        if (!reactToDamage) return;

        if (isReacting || isSearching) return;
        if (isEscaping) return;

        if (CanSeeAnyEnemy())
        {
            Debug.Log("👀 Бот видит врага! Реакция на урон отменена.");
            return;
        }

        // Drops the chase and any patrol wait but keeps patrolTarget, so patrol resumes toward the
        // same point after the search.
        StopChasing();
        isWaiting = false;
        rb.linearVelocity = Vector2.zero;

        isReacting = true;
        reactionTimer = reactionDelay;

        Debug.Log($"💥 Бот получил урон, но не видит врага! Задержка реакции: {reactionDelay} сек.");
    }

    private void InitializePatrolPoints()
    {
        patrolPointPositions.Clear();

        // If every entry is null, isUsingPatrolPoints is still true, but callers fall back to
        // random points because the copied list is empty.
        if (patrolPoints.Count > 0 && usePatrolPoints)
        {
            isUsingPatrolPoints = true;

            foreach (var point in patrolPoints)
            {
                if (point != null)
                {
                    patrolPointPositions.Add(point.position);
                }
            }

            Debug.Log($"✅ Инициализировано {patrolPointPositions.Count} точек патрулирования");
        }
        else
        {
            isUsingPatrolPoints = false;
            Debug.Log("🔄 Используется случайное патрулирование");
        }
    }

    private void SetNextPatrolTarget()
    {
        // The remembered player position takes priority over every other target source.
        if (useRememberedAsPatrolTarget && hasRememberedPosition)
        {
            patrolTarget = rememberedPlayerPosition;
            isGoingToRememberedPosition = true;
            Debug.Log($"🧠 Установлена запомненная позиция игрока: {patrolTarget}");
            return;
        }

        if (isUsingPatrolPoints && patrolPointPositions.Count > 0)
        {
            if (randomizePatrolPoints)
            {
                patrolTarget = GetRandomVisiblePatrolPoint();
                // IndexOf returns the first matching position, so duplicate points share an index;
                // the -1 case is mapped to 0.
                currentPatrolIndex = patrolPointPositions.IndexOf(patrolTarget);
                if (currentPatrolIndex == -1) currentPatrolIndex = 0;
                Debug.Log($"🎯 Случайная видимая точка: {patrolTarget}");
            }
            else
            {
                // Reuses currentPatrolIndex, which is 0 at Start.
                patrolTarget = patrolPointPositions[currentPatrolIndex];
                Debug.Log($"🎯 Цель патрулирования: {patrolTarget}");
            }
        }
        else
        {
            patrolTarget = FindValidPointWithVisibility();
            Debug.Log($"🎯 Случайная цель патрулирования (с проверкой видимости): {patrolTarget}");
        }
    }

    private void AdvanceToNextPatrolPoint()
    {
        // Runs when a wait ends; the remembered player position again takes priority.
        if (useRememberedAsPatrolTarget && hasRememberedPosition)
        {
            patrolTarget = rememberedPlayerPosition;
            isGoingToRememberedPosition = true;
            Debug.Log($"🧠 Иду к запомненной позиции игрока: {patrolTarget}");
            return;
        }

        if (!isUsingPatrolPoints || patrolPointPositions.Count == 0)
        {
            SetNewRandomPatrolTarget();
            return;
        }

        if (randomizePatrolPoints)
        {
            Vector2 newTarget = GetRandomVisiblePatrolPoint();

            // With more than one point, up to 10 redraws try to avoid the point just reached; a
            // single point is simply repeated.
            if (patrolPointPositions.Count > 1)
            {
                int attempts = 0;
                while (newTarget == patrolTarget && attempts < 10)
                {
                    newTarget = GetRandomVisiblePatrolPoint();
                    attempts++;
                }
            }

            patrolTarget = newTarget;
            currentPatrolIndex = patrolPointPositions.IndexOf(patrolTarget);
            if (currentPatrolIndex == -1) currentPatrolIndex = 0;
            Debug.Log($"🎯 Следующая видимая точка: {patrolTarget}");
        }
        else
        {
            if (loopPatrolPoints)
            {
                // Wraps around: with 3 points, index 2 goes to (2 + 1) % 3 = 0.
                currentPatrolIndex = (currentPatrolIndex + 1) % patrolPointPositions.Count;
            }
            else
            {
                // Without looping, passing the last point switches the bot to random patrol for
                // good, since only Start turns point patrol back on.
                if (currentPatrolIndex + 1 >= patrolPointPositions.Count)
                {
                    Debug.Log("🏁 Все точки патрулирования пройдены! Переход к случайному патрулированию");
                    isUsingPatrolPoints = false;
                    SetNewRandomPatrolTarget();
                    return;
                }
                currentPatrolIndex++;
            }

            patrolTarget = patrolPointPositions[currentPatrolIndex];
        }

        // The index is shown 1-based.
        Debug.Log($"🎯 Следующая точка: {currentPatrolIndex + 1}/{patrolPointPositions.Count} - {patrolTarget}");
    }

    private void SetNewRandomPatrolTarget()
    {
        patrolTarget = FindValidPointWithVisibility();
        Debug.Log($"🎯 Новая случайная цель (с проверкой видимости): {patrolTarget}");
    }

    private Transform GetNearestTarget()
    {
        if (vision == null || vision.visibleTargets.Count == 0)
            return null;

        Transform nearest = null;
        float minDistance = Mathf.Infinity;

        // Scans every visible target whatever its tag; on equal distances the first one found is
        // kept.
        foreach (Transform enemy in vision.visibleTargets)
        {
            float distance = Vector2.Distance(transform.position, enemy.position);
            if (distance < minDistance)
            {
                minDistance = distance;
                nearest = enemy;
            }
        }

        return nearest;
    }

    private void ChaseTarget(Transform target)
    {
        currentTarget = target;
        IsChasing = true;

        float distance = Vector2.Distance(transform.position, target.position);

        // Inside stopDistance the bot halts and keeps its last rotation; otherwise it turns toward
        // the target and moves at full moveSpeed.
        if (stopWhenReached && distance <= stopDistance)
        {
            rb.linearVelocity = Vector2.zero;
        }
        else
        {
            // The direction is recomputed every frame, so the bot follows a moving target.
            Vector2 direction = (target.position - transform.position).normalized;
            RotateBotSimple(direction);
            rb.linearVelocity = direction * moveSpeed;
        }
    }

    private Vector2 GetForwardDirection()
    {
        // Maps the configured forward axis to its current world direction; for example, Up gives
        // transform.up.
        if (forwardDirection == Vector2.up)
        {
            return transform.up;
        }
        else if (forwardDirection == Vector2.left)
        {
            return -transform.right;
        }
        else if (forwardDirection == Vector2.down)
        {
            return -transform.up;
        }
        else
        {
            return transform.right;
        }
    }

    private void RotateBotSimple(Vector2 direction)
    {
        // Atan2 gives the angle from world right: direction (0, 1) gives 90 degrees, and with
        // forward Up the -90 offset gives 0, where local up already points that way.
        float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        if (forwardDirection == Vector2.up)
        {
            targetAngle -= 90f;
        }
        else if (forwardDirection == Vector2.left)
        {
            targetAngle += 180f;
        }
        else if (forwardDirection == Vector2.down)
        {
            targetAngle += 90f;
        }

        Quaternion targetRotation = Quaternion.Euler(0f, 0f, targetAngle);
        // Each frame closes a fraction of the remaining angle: 5 at 60 frames per second is about
        // 0.08, and factors above 1 clamp to an instant turn.
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
    }

    private void Patrol()
    {
        // Clears any chase state, so IsChasing turns false as soon as no target is in range.
        currentTarget = null;
        IsChasing = false;

        if (isGoingToRememberedPosition && hasRememberedPosition)
        {
            float distToRemembered = Vector2.Distance(transform.position, rememberedPlayerPosition);
            // Within 0.5 units of the remembered spot, memory is cleared and the next regular
            // target is chosen, unless a target is in range.
            if (distToRemembered < 0.5f)
            {
                isGoingToRememberedPosition = false;
                Debug.Log("📍 Достигнута запомненная позиция игрока");

                if (!CanSeeAnyEnemy())
                {
                    hasRememberedPosition = false;
                    Debug.Log("🧠 Память стёрта после достижения позиции");
                    SetNextPatrolTarget();
                }
            }
        }

        // While waiting the bot stands still; when the wait ends it moves on to the next target.
        if (isWaiting)
        {
            waitTimer -= Time.deltaTime;
            rb.linearVelocity = Vector2.zero;

            if (waitTimer <= 0f)
            {
                isWaiting = false;
                AdvanceToNextPatrolPoint();
            }
            return;
        }

        Vector2 direction = (patrolTarget - (Vector2)transform.position).normalized;
        float distance = Vector2.Distance(transform.position, patrolTarget);

        // Uses the same 0.5-unit arrival radius as for the remembered spot.
        if (distance < 0.5f)
        {
            isWaiting = true;
            waitTimer = waitAtPointTime;
            rb.linearVelocity = Vector2.zero;
            Debug.Log($"⏳ Достигнута точка. Ожидание {waitAtPointTime} сек.");
        }
        else
        {
            RotateBotSimple(direction);
            // Patrol runs at half moveSpeed.
            rb.linearVelocity = direction * (moveSpeed * 0.5f);
        }
    }

    public bool IsMoving()
    {
        // The 0.1 threshold is the same one CheckStuck uses.
        return rb.linearVelocity.magnitude > 0.1f;
    }

    private void PlaySound()
    {
        // The integer Random.Range excludes its upper bound, so Length itself is never picked.
        audioSource.PlayOneShot(footsteps[Random.Range(0, footsteps.Length)]);
    }

    public void StopChasing()
    {
        // Also zeroes the velocity, so the bot halts until the next Update picks a behaviour.
        currentTarget = null;
        IsChasing = false;
        rb.linearVelocity = Vector2.zero;
    }
}
