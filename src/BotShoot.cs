/*
 * Drives a 2D enemy's gunfire. Each Update picks a target from BotVision2D, or the object tagged
 * Player when there is no vision component, and turns toward it while it is visible. It fires once
 * the target is between minDistanceToShoot and shootRange, visible, and not behind a "Wall"-layer
 * collider, and once the first-shot delay and shootCooldown have elapsed with no reload running.
 * Shoot spreads each pellet by a random angle, then either casts a sniper ray or spawns a bullet
 * prefab with an instant damage raycast. Update, Shoot and the Reload coroutine share currentAmmo,
 * isReloading and nextShootTime.
 */
using System;
using System.Collections;
using UnityEngine;

public class BotShoot : MonoBehaviour
{
    [Header("Настройки стрельбы")]
    [SerializeField] private int damage = 10;
    [SerializeField] private float shootRange = 15f;
    [SerializeField] private float shootCooldown = 0.5f;
    [SerializeField] private float spreadAngle = 5f;
    [SerializeField] private int bulletCount = 1;
    [SerializeField] private bool isShotgun;

    [Header("Боеприпасы")]
    [SerializeField] private int maxAmmo = 30;
    [SerializeField] private bool infiniteAmmo = false;
    [SerializeField] private float reloadTime = 2f;

    [Header("Префабы")]
    [SerializeField] private GameObject bulletPrefab;
    [SerializeField] private Transform firePoint;

    [Header("Эффекты")]
    [SerializeField] private GameObject enemyHitEffect;
    [SerializeField] private GameObject objectHitEffect;
    [SerializeField] private GameObject fireEffect;
    [SerializeField] private bool canShootThroughWalls = false;

    [Header("Снайперская винтовка")]
    [SerializeField] private bool isSniperRifle = false;
    [SerializeField] private Color sniperRayColor = Color.red;
    [SerializeField] private float sniperRayDuration = 0.05f;
    [SerializeField] private float fireEffectDuration = 0.08f;

    [Header("Настройки ИИ")]
    [SerializeField] private bool isActive = true;
    [SerializeField] private float minDistanceToShoot = 2f;

    [Header("Теги")]
    [SerializeField] private string bulletTag = "EnemyBullet";

    [Header("Слежение за целью")]
    [SerializeField] private bool rotateToTarget = true;
    [SerializeField] private float rotationSpeed = 360f;

    [Header("Задержка первого выстрела")]
    [SerializeField] private bool enableFirstShotDelay = true;
    [SerializeField] private float firstShotDelay = 1.5f;
    [SerializeField] private bool resetDelayOnTargetLost = true;

    /// <summary>
    /// Filled to maxAmmo in Start and by Reload; Shoot lowers it by one per call, however many
    /// pellets leave.
    /// </summary>
    private int currentAmmo;
    private bool canShoot = true;
    private bool isReloading = false;
    /// <summary>
    /// Time.time from which the next shot may fire; e.g. a shot at 4.0 with shootCooldown 0.5
    /// blocks firing until 4.5.
    /// </summary>
    private float nextShootTime = 0f;

    private Transform currentTarget;
    private BotVision2D vision;
    private BotActions2D actions;
    private Rigidbody2D rb;
    /// <summary>
    /// First-shot delay state, used by CanShootWithDelay and cleared in Update when the target is
    /// lost: lastTarget detects a target switch, targetEnterTime marks when the target came into
    /// range, and hasShotSinceEnter lifts the delay after the first shot.
    /// </summary>
    private float targetEnterTime = 0f;
    private bool isTargetInRange = false;
    private bool hasShotSinceEnter = false;
    private Transform lastTarget = null;

    public Action<Transform> OnShoot;
    public Action OnReloadStart;
    public Action OnReloadEnd;
    private PlayerStateManager psm;
    /// <summary>
    /// Local axis the sprite treats as its front, copied from BotVision2D in Start; it stays right
    /// when there is no vision component.
    /// </summary>
    private Vector2 forwardDirection = Vector2.right;

    [Header("Звуки")]
    public AudioSource audioSource;
    public AudioClip[] shootSounds;
    public AudioClip dopShootSound;
    public AudioClip shotgunSound;
    public AudioClip rpgSound;
    public AudioClip[] reloadSounds;

    public bool isShotgunSound = false;

    void Start()
    {
        currentAmmo = maxAmmo;
        vision = GetComponent<BotVision2D>();
        actions = GetComponent<BotActions2D>();
        rb = GetComponent<Rigidbody2D>();
        psm = GetComponent<PlayerStateManager>();

        // Falls back to the bot's own transform so SpawnBullet has a position to spawn from.
        if (firePoint == null)
            firePoint = transform;

        if (vision != null)
        {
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
                default:
                    forwardDirection = Vector2.right;
                    break;
            }
        }

        if (bulletPrefab == null)
        {
            Debug.LogError("❌ BulletPrefab не назначен в инспекторе у врага!");
        }
    }

    void Update()
    {
        // While the state manager reports Stiking the whole frame is skipped, including targeting,
        // turning and the debug drawing.
        if (psm != null && psm.state == PlayerStateManager.State.Stiking) return;
        if (!isActive)
            return;
        UpdateTarget();

        if (currentTarget != null && CanSeeTarget())
        {
            RotateTowardsTarget();
        }

        // Range, sight and wall checks run before the delay, so CanShootWithDelay only runs for a
        // target that could be hit.
        if (currentTarget != null && CanShootTarget())
        {
            bool delayPassed = CanShootWithDelay();
            if (delayPassed && Time.time >= nextShootTime && canShoot && !isReloading)
            {
                // With no ammo left and infiniteAmmo off, the attempt starts a reload instead of
                // firing.
                if (currentAmmo > 0 || infiniteAmmo)
                {
                    Shoot();
                    nextShootTime = Time.time + shootCooldown;
                    // Marks the first shot so CanShootWithDelay stops holding fire until the
                    // target changes or is lost.
                    hasShotSinceEnter = true;
                }
                else if (!isReloading)
                {
                    StartCoroutine(Reload());
                }
            }
        }
        else if (resetDelayOnTargetLost && isTargetInRange)
        {
            isTargetInRange = false;
            hasShotSinceEnter = false;
            lastTarget = null;
        }

        // Scene view aids: a blue ray along the bot's front and a yellow line to the target.
        Debug.DrawRay(transform.position, GetForwardDirection() * 3, Color.blue);
        if (currentTarget != null)
            Debug.DrawLine(transform.position, currentTarget.position, Color.yellow);
    }

    /// <summary>
    /// A newly seen target costs one frame, in which it is only recorded; the next frame in range
    /// stamps targetEnterTime; then firing waits until firstShotDelay has passed, and after a shot
    /// hasShotSinceEnter keeps returning true. Example: range entered at t = 10 with firstShotDelay
    /// 1.5 gives false until t = 11.5, then true.
    /// </summary>
    bool CanShootWithDelay()
    {
        if (!enableFirstShotDelay)
            return true;

        if (lastTarget != currentTarget)
        {
            lastTarget = currentTarget;
            isTargetInRange = false;
            hasShotSinceEnter = false;
            targetEnterTime = 0f;
            return false;
        }

        float distance = Vector2.Distance(transform.position, currentTarget.position);
        bool isInRange = distance <= shootRange && distance >= minDistanceToShoot;

        if (isInRange && !isTargetInRange)
        {
            isTargetInRange = true;
            targetEnterTime = Time.time;
            hasShotSinceEnter = false;
            Debug.Log($"🎯 Цель вошла в зону обстрела! Задержка {firstShotDelay} сек.");
            return false;
        }

        if (!isInRange && isTargetInRange)
        {
            isTargetInRange = false;
            hasShotSinceEnter = false;
            Debug.Log("🎯 Цель вышла из зоны обстрела");
            return false;
        }

        if (hasShotSinceEnter)
            return true;

        if (isTargetInRange && !hasShotSinceEnter)
        {
            float timeSinceEnter = Time.time - targetEnterTime;
            if (timeSinceEnter < firstShotDelay)
            {
                // Logs the countdown only on frames whose count is a multiple of 60, about once a
                // second at 60 fps.
                if (Time.frameCount % 60 == 0)
                    Debug.Log($"⏳ Ожидание первого выстрела: {timeSinceEnter:F1}/{firstShotDelay} сек.");
                return false;
            }
            else
            {
                Debug.Log("✅ Задержка прошла! Можно стрелять.");
                return true;
            }
        }

        return true;
    }

    /// <summary>
    /// Turns the configured front axis into its current world direction, so it follows the bot's
    /// rotation; Update uses it only for the debug ray.
    /// </summary>
    Vector2 GetForwardDirection()
    {
        if (forwardDirection == Vector2.up)
            return transform.up;
        else if (forwardDirection == Vector2.left)
            return -transform.right;
        else if (forwardDirection == Vector2.down)
            return -transform.up;
        else
            return transform.right;
    }

    /// <summary>
    /// If there is no vision component and no Player-tagged object exists, currentTarget keeps its
    /// previous value.
    /// </summary>
    void UpdateTarget()
    {
        if (vision != null)
        {
            currentTarget = vision.GetClosestTarget();
        }
        else
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
                currentTarget = player.transform;
        }
    }

    bool CanSeeTarget()
    {
        if (currentTarget == null)
            return false;
        if (vision != null && !vision.IsTargetVisible(currentTarget))
            return false;
        return true;
    }

    /// <summary>
    /// Turns the bot toward the target at no more than rotationSpeed degrees per second.
    /// </summary>
    void RotateTowardsTarget()
    {
        if (!rotateToTarget)
            return;
        if (currentTarget == null)
            return;

        Vector2 direction = (currentTarget.position - transform.position).normalized;
        float targetAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;

        // Offsets the angle so the chosen front axis, not local right, ends up on the target.
        // Example: a target straight above gives 90°; with an Up front this becomes 0°, leaving
        // transform.up pointing at it.
        if (forwardDirection == Vector2.up)
            targetAngle -= 90f;
        else if (forwardDirection == Vector2.left)
            targetAngle += 180f;
        else if (forwardDirection == Vector2.down)
            targetAngle += 90f;

        Quaternion targetRotation = Quaternion.Euler(0, 0, targetAngle);
        // RotateTowards caps each frame's turn; at 360 degrees per second and 60 fps that is 6
        // degrees.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationSpeed * Time.deltaTime);
    }

    bool CanShootTarget()
    {
        if (currentTarget == null)
            return false;

        float distance = Vector2.Distance(transform.position, currentTarget.position);
        if (distance > shootRange)
            return false;
        if (distance < minDistanceToShoot)
            return false;

        if (vision != null && !vision.IsTargetVisible(currentTarget))
            return false;

        // Only colliders on the "Wall" layer block the line, and the ray stops at the target's
        // distance, so walls behind the target do not count.
        if (!canShootThroughWalls)
        {
            Vector2 directionToTarget = (currentTarget.position - transform.position).normalized;
            RaycastHit2D hit = Physics2D.Raycast(transform.position, directionToTarget, distance, LayerMask.GetMask("Wall"));
            if (hit.collider != null)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Fires one volley at currentTarget: sound, muzzle flash, then per pellet a spread direction
    /// handled as a sniper ray or a bullet, followed by ammo, event and auto-reload bookkeeping.
    /// </summary>
    void Shoot()
    {
        if (currentTarget == null)
            return;

        
        PlaySound();
       

        // Aim is taken from the bot's centre, and the rays in the loop start there too, while
        // SpawnBullet places the bullet at firePoint.
        Vector2 targetDirection = (currentTarget.position - transform.position).normalized;

        

        if (fireEffect != null)
            StartCoroutine(ShowFireEffect());

        // Only shotguns use bulletCount; any other weapon fires one projectile even if bulletCount
        // is larger.
        int bullets = isShotgun ? bulletCount : 1;
        for (int i = 0; i < bullets; i++)
        {
            // Each pellet gets its own uniform angle in [-spreadAngle, spreadAngle], e.g. up to 5
            // degrees either side by default.
            float randomSpread = UnityEngine.Random.Range(-spreadAngle, spreadAngle);
            Vector2 spreadDirection = RotateVector(targetDirection, randomSpread);
            
            if (isSniperRifle)
            {
                FireSniper(transform.position, spreadDirection);
            }
            else
            {
                SpawnBullet(transform.position, spreadDirection);
                // The spawned bullet and this raycast are separate: the raycast applies damage at
                // once, in the same frame as the spawn.
                CheckHit(transform.position, spreadDirection, i);
            }
        }

        if (!infiniteAmmo)
        {
            currentAmmo--;
            Debug.Log($"Враг выстрелил! Осталось патронов: {currentAmmo}/{maxAmmo}");
        }

        OnShoot?.Invoke(currentTarget);

        // The reload begins right after the last round leaves, rather than on a later Update.
        if (currentAmmo <= 0 && !isReloading && !infiniteAmmo)
        {
            StartCoroutine(Reload());
        }
    }

    void CheckHit(Vector2 origin, Vector2 direction, int index)
    {
        // Starts 0.1 back along the ray and runs 0.1 farther, so the full shootRange is still
        // covered from the original origin. The bot's own collider, which holds the start, is
        // passed over: the nearest other hit counts.
        RaycastHit2D hit = System.Array.Find(Physics2D.RaycastAll(origin - direction * 0.1f, direction, shootRange + 0.1f),
            h => h.collider.gameObject != gameObject);

        // Array.Find returns a default hit with a null collider when nothing but the bot was
        // struck, which this check filters out.
        if (hit.collider != null)
        {
            SpawnHitEffect(hit, origin);

            // Only a Player-tagged collider takes damage; any other nearest collider absorbs the
            // shot.
            if (hit.collider.CompareTag("Player"))
            {
                PlayerHealthSystem playerHealth = hit.collider.GetComponent<PlayerHealthSystem>();
                if (playerHealth != null)
                {
                    playerHealth.TakeDamage(damage);
                    Debug.Log($"Враг нанёс {damage} урона игроку!");
                }
            }
        }
    }

    /// <summary>
    /// The sniper shot pierces: every Player-tagged collider along the ray takes double damage (20
    /// with damage 10) until the first collider tagged Wall or Let, where the drawn line ends.
    /// Colliders with other tags are passed through with no effect.
    /// </summary>
    void FireSniper(Vector2 origin, Vector2 direction)
    {
        RaycastHit2D[] hits = Physics2D.RaycastAll(origin - direction * 0.1f, direction, shootRange + 0.1f);

        // Сортируем по расстоянию
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));

        // End of the drawn line when no Wall or Let collider stops the ray.
        Vector2 endPoint = origin + direction * shootRange;

        foreach (var hit in hits)
        {
            if (hit.collider.gameObject == gameObject)
                continue;

            SpawnHitEffect(hit, origin);

            if (hit.collider.CompareTag("Player"))
            {
                PlayerHealthSystem playerHealth = hit.collider.GetComponent<PlayerHealthSystem>();
                if (playerHealth != null)
                {
                    playerHealth.TakeDamage(damage * 2);
                }
            }
            else if (hit.collider.CompareTag("Wall") || hit.collider.CompareTag("Let"))
            {
                endPoint = hit.point;
                break;
            }
        }
        StartCoroutine(ShowSniperLine(origin, endPoint));
    }

    /// <summary>
    /// Draws a two-point line that fades to transparent toward its end, keeps it for
    /// sniperRayDuration seconds, then removes it.
    /// </summary>
    IEnumerator ShowSniperLine(Vector2 start, Vector2 end)
    {
        GameObject go = new GameObject("SniperLine_Bot");
        LineRenderer lr = go.AddComponent<LineRenderer>();
        lr.positionCount = 2;
        lr.startWidth = 0.03f;
        lr.endWidth = 0.03f;
        lr.startColor = sniperRayColor;
        lr.endColor = new Color(sniperRayColor.r, sniperRayColor.g, sniperRayColor.b, 0f);
        // A new material is made for every ray and is destroyed along with the object.
        Material material = new Material(Shader.Find("Sprites/Default"));
        lr.material = material;

        lr.SetPosition(0, new Vector3(start.x, start.y, 0));
        lr.SetPosition(1, new Vector3(end.x, end.y, 0));

        yield return new WaitForSeconds(sniperRayDuration);
        Destroy(material);
        Destroy(go);
    }

    

    /// <summary>
    /// Picks enemyHitEffect for Player hits and objectHitEffect for Wall or Let hits; other tags
    /// get no effect.
    /// </summary>
    void SpawnHitEffect(RaycastHit2D hit, Vector2 origin)
    {
        GameObject effectPrefab = null;

        if (hit.collider.CompareTag("Player"))
            effectPrefab = enemyHitEffect;
        else if (hit.collider.CompareTag("Wall") || hit.collider.CompareTag("Let"))
            effectPrefab = objectHitEffect;

        if (effectPrefab == null)
            return;

        Vector2 hitDirection = (origin - hit.point).normalized;
        // Turns the effect so its local up axis faces back toward the shooter. Example: a shooter
        // due left of the hit gives a 180° direction, so the angle is 90°, which rotates up onto
        // (-1, 0).
        float angle = Mathf.Atan2(hitDirection.y, hitDirection.x) * Mathf.Rad2Deg - 90f;

        Instantiate(effectPrefab, hit.point, Quaternion.Euler(0, 0, angle));
    }

    void SpawnBullet(Vector2 origin, Vector2 direction)
    {
        if (bulletPrefab == null)
        {
            Debug.LogError("❌ BulletPrefab не назначен в инспекторе!");
            return;
        }

        // Start already replaced a missing firePoint, so origin only serves if firePoint has
        // become null since then.
        Vector3 spawnPos = firePoint != null ? firePoint.position : (Vector3)origin;
        // Pushes the spawn half a unit along the shot so the bullet starts ahead of the spawn
        // point.
        spawnPos += (Vector3)direction * 0.5f;

        GameObject bullet = Instantiate(bulletPrefab, spawnPos, Quaternion.identity);

        // Activates the clone in case the prefab is stored inactive.
        bullet.SetActive(true);

        // AllyBullet takes priority and is the only type given a damage value; a plain Bullet only
        // gets its direction.
        AllyBullet allyBullet = bullet.GetComponent<AllyBullet>();
        if (allyBullet != null)
        {
            allyBullet.Init(direction);
            allyBullet.SetDamage(damage);
        }
        else
        {
            Bullet enemyBullet = bullet.GetComponent<Bullet>();
            if (enemyBullet != null)
            {
                enemyBullet.Init(direction);
            }
            else
            {
                Debug.LogError("❌ На префабе пули нет компонента EnemyBullet или Bullet!");
                Destroy(bullet);
            }
        }
    }

    /// <summary>
    /// Rotates v counter-clockwise by the given degrees; e.g. (1, 0) by 90 gives (0, 1).
    /// </summary>
    Vector2 RotateVector(Vector2 v, float degrees)
    {
        float radians = degrees * Mathf.Deg2Rad;
        float x = v.x * Mathf.Cos(radians) - v.y * Mathf.Sin(radians);
        float y = v.x * Mathf.Sin(radians) + v.y * Mathf.Cos(radians);
        return new Vector2(x, y);
    }

    /// <summary>
    /// isReloading is raised before the wait, which stops Update, Shoot and ReloadNow from starting
    /// a second reload. Ammo is refilled only after reloadTime, with OnReloadStart and OnReloadEnd
    /// bracketing the pause.
    /// </summary>
    IEnumerator Reload()
    {
        if (reloadSounds != null && reloadSounds.Length > 0)
        {
            int randomIndex = UnityEngine.Random.Range(0, reloadSounds.Length);
            audioSource.PlayOneShot(reloadSounds[randomIndex]);
        }
      
        Debug.Log("🔄 " + gameObject.name + ": Перезарядка...");
        isReloading = true;
        OnReloadStart?.Invoke();

        yield return new WaitForSeconds(reloadTime);

        currentAmmo = maxAmmo;
        isReloading = false;
        OnReloadEnd?.Invoke();

        Debug.Log("✅ " + gameObject.name + ": Перезарядился!");
    }

    /// <summary>
    /// Shows the scene's fireEffect object for fireEffectDuration seconds and hides it again; it is
    /// toggled, not instantiated.
    /// </summary>
    IEnumerator ShowFireEffect()
    {
        if (fireEffect != null)
        {
            fireEffect.SetActive(true);
            yield return new WaitForSeconds(fireEffectDuration);
            fireEffect.SetActive(false);
        }
    }

    /// <summary>
    /// Update calls UpdateTarget on every frame it runs past its early returns, so this value is
    /// normally replaced on the next one.
    /// </summary>
    public void SetTarget(Transform target)
    {
        currentTarget = target;
    }

    public void ToggleActive()
    {
        isActive = !isActive;
    }

    /// <summary>
    /// An inactive bot skips the rest of Update: no targeting, turning or firing.
    /// </summary>
    public void SetActive(bool active)
    {
        isActive = active;
    }

    /// <summary>
    /// Reloads even with a full magazine; ignored while a reload is already running.
    /// </summary>
    public void ReloadNow()
    {
        if (!isReloading)
            StartCoroutine(Reload());
    }

    public int GetCurrentAmmo()
    {
        return currentAmmo;
    }

    public bool IsReloading()
    {
        return isReloading;
    }

    /// <summary>
    /// The red ring is shootRange and the green ring is minDistanceToShoot; the bot fires only in
    /// the band between them.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, shootRange);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, minDistanceToShoot);
    }
    /// <summary>
    /// isShotgunSound picks shotgunSound instead of a random shootSounds clip; a sniper rifle
    /// layers dopShootSound on top of that clip.
    /// </summary>
    private void PlaySound()
    {
        int randomIndex = UnityEngine.Random.Range(0, shootSounds.Length);
        if (isShotgunSound)
        {
            audioSource.PlayOneShot(shotgunSound);
        }
        else
        {
            audioSource.PlayOneShot(shootSounds[randomIndex]);
            if (isSniperRifle)
            {
                audioSource.PlayOneShot(dopShootSound);
            }
        }
    }
}
