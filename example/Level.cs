// The example's level: the game's real scripts joined the way a level scene joins them, with blank
// placeholder prefabs in place of the art.
using N.Fridman.CameraFollow.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Level
{
    /// <summary>
    /// Build sets these again each time a scene loads, and Program reads them after every command
    /// to print its status line.
    /// </summary>
    public static PlayerHealthSystem player, ally;
    public static EnemyHealthSustem enemy;
    public static SpiritForm spirit;
    public static TextMeshProUGUI dialogueText;
    /// <summary>
    /// healthBar, corpse, blood, dust, hit, bullet and allyBullet go through Host.Prefab, which
    /// takes them out of the scene. They never wake or update and serve only as originals to clone.
    /// video, ammoText and reloadImage stay in the scene.
    /// </summary>
    public static GameObject video, ammoText, reloadImage, healthBar, corpse, blood, dust, hit, bullet, allyBullet;
    public static Camera cam;
    public static CameraFollow2D follow;

    /// <summary>
    /// One clip stands for every sound. Each letter, footstep, shot and reload list below holds
    /// just this one.
    /// </summary>
    static readonly AudioClip sound = new AudioClip { name = "Sound" };

    /// <summary>Every "LevelN" is this one level.</summary>
    public static void Build(string name)
    {
        // The name is ignored, so every scene name gives this same layout. Core has to run first:
        // it creates cam, follow and the prefabs that Unit, Ally and Enemy read, which would
        // otherwise be null or left over from the scene before.
        Core();
        // A box 1 wide and 3 tall centred at (6, 3), so it spans x 5.5 to 6.5 and y 1.5 to 4.5.
        Wall(new Vector2(6, 3), new Vector2(1, 3));
        Dialogue(new Vector2(3, 0), "Привет, боец.", "Враг за стеной. Удачи!");
        Exit(new Vector2(-4, 0));
        spirit = Spirit();
        player = Unit(new Vector2(0, 0), PlayerStateManager.State.playable).GetComponent<PlayerHealthSystem>();
        // Set only once the player exists. CameraFollow2D reads it in every LateUpdate and does
        // nothing while it is null.
        follow.playerTransform = player.transform;
        ally = Ally(new Vector2(0, -2)).GetComponent<PlayerHealthSystem>();
        // From the enemy at (12, -1) to the player at (0, 0) or the ally at (0, -2) the distance
        // is √145 ≈ 12.04, inside the 14-unit view radius that Eyes sets.
        enemy = Enemy(new Vector2(12, -1)).GetComponent<EnemyHealthSustem>();
    }

    /// <summary>What every level holds: the managers, the camera rig, the fade, the UI and the prefabs.</summary>
    public static void Core()
    {
        new GameObject("GameManager").AddComponent<GameManager>();
        video = new GameObject("Video");
        // Created inactive, so Host's Wake skips it and its components until it is activated.
        video.SetActive(false);
        new GameObject("LevelManager").AddComponent<LevelManager>().video = video;

        var rig = new GameObject("CameraRig");
        // The rig starts at z -10, and CameraFollow2D keeps that z while copying the target's x
        // and y.
        rig.transform.position = new Vector3(0, 0, -10);
        follow = rig.AddComponent<CameraFollow2D>();
        var camera = new GameObject("Camera");
        camera.transform.parent = rig.transform;
        cam = camera.AddComponent<Camera>();
        camera.AddComponent<CameraShake>();

        var fade = new GameObject("FadeScreen").AddComponent<FadeScreen>();
        fade.fadeImage = fade.gameObject.AddComponent<Image>();
        // Alpha starts at 0, fully clear. FadeScreen.FadeOut raises it to 1 before its callback
        // runs.
        fade.fadeImage.color = new Color(0, 0, 0, 0);
        ammoText = new GameObject("AmmoText");
        ammoText.AddComponent<TextMeshProUGUI>().text = "30";
        reloadImage = new GameObject("ReloadImage");
        reloadImage.AddComponent<Image>();

        healthBar = new GameObject("HealthBar");
        // The fill Image sits on the bar object itself. HealthBar.SetFill sets its fillAmount to
        // current over max, so 25 of 50 gives 0.5.
        healthBar.AddComponent<HealthBar>().fill = healthBar.AddComponent<Image>();
        // Taken out of the scene only after its components are added. Unit and EnemyHealth hand it
        // over as healthBarPrefab.
        Host.Prefab(healthBar);
        corpse = Host.Prefab(new GameObject("Corpse") { tag = "Corpse" });
        blood = Effect("Blood", 1f);
        dust = Effect("Dust", 0.5f);
        hit = Effect("Hit", 0.3f);
        bullet = Projectile(false);
        allyBullet = Projectile(true);
    }

    public static GameObject Effect(string name, float time)
    {
        // The tag equals the name, so the blood effect is tagged "Blood", and so on. Destroyer's
        // time is 1 s for blood, 0.5 s for dust and 0.3 s for hits.
        var go = new GameObject(name) { tag = name };
        go.AddComponent<Destroyer>().time = time;
        return Host.Prefab(go);
    }

    static GameObject Projectile(bool isAlly)
    {
        // The two bullets share one shape, speed and Destroyer time, and differ only in name and
        // script.
        var go = new GameObject(isAlly ? "AllyBullet" : "Bullet") { layer = LayerMask.NameToLayer("Ignore Raycast") };
        var shape = go.AddComponent<CircleCollider2D>();
        shape.radius = 0.05f;
        // A trigger, not a solid body, so a bullet passes into colliders and reacts in
        // OnTriggerEnter2D. AllyBullet does so for objects tagged Enemy or Let.
        shape.isTrigger = true;
        if (isAlly) go.AddComponent<AllyBullet>().speed = 20f;
        else go.AddComponent<Bullet>().speed = 20f;
        // At speed 20, a bullet covers 40 units in the 2 seconds set as its Destroyer time.
        go.AddComponent<Destroyer>().time = 2f;
        return Host.Prefab(go);
    }

    public static GameObject Wall(Vector2 at, Vector2 size)
    {
        // The "Let" tag is what makes AllyBullet destroy itself on contact. The "Wall" layer is
        // the only one Eyes puts in obstacleMask.
        var go = new GameObject("Wall") { tag = "Let", layer = LayerMask.NameToLayer("Wall") };
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().size = size;
        return go;
    }

    // Trigger areas sit on "Ignore Raycast", so shots and sight pass through them.
    static GameObject Area(string name, Vector2 at, out GameObject mark)
    {
        var go = new GameObject(name) { layer = LayerMask.NameToLayer("Ignore Raycast") };
        go.transform.position = at;
        go.AddComponent<BoxCollider2D>().isTrigger = true;
        mark = new GameObject(name + "Mark");
        mark.transform.parent = go.transform;
        // The mark is an inactive child. DialogueTrigger or Exit receives it as triggerMark.
        mark.SetActive(false);
        return go;
    }

    public static DialogueTrigger Dialogue(Vector2 at, params string[] phrases)
    {
        // Every call builds its own DialogueSystem, and dialogueText ends up on the last one's
        // text. A level with two dialogues would show only the last in the status line.
        var system = new GameObject("DialogueSystem").AddComponent<DialogueSystem>();
        system.dialogPanel = new GameObject("DialogPanel");
        // One TextMeshProUGUI is both phraseText and Level.dialogueText, so the status line shows
        // whatever the system writes there.
        dialogueText = system.phraseText = system.dialogPanel.AddComponent<TextMeshProUGUI>();
        system.audioSource = system.gameObject.AddComponent<AudioSource>();
        system.letterSounds = new[] { sound };

        var trigger = Area("DialogueTrigger", at, out GameObject mark).AddComponent<DialogueTrigger>();
        trigger.triggerMark = mark;
        // CreateInstance gives a fresh DialogueData, and the phrases keep the order they were
        // passed in.
        trigger.dialogData = ScriptableObject.CreateInstance<DialogueData>();
        trigger.dialogData.phrases = phrases;
        return trigger;
    }

    public static Exit Exit(Vector2 at)
    {
        var exit = Area("Exit", at, out GameObject mark).AddComponent<Exit>();
        exit.triggerMark = mark;
        return exit;
    }

    /// <summary>The spirit waits switched off: component disabled, body hidden, collider and trail off.</summary>
    public static SpiritForm Spirit()
    {
        var go = new GameObject("Spirit");
        // SpiritForm.Start fetches this Rigidbody2D, and its FixedUpdate moves it with
        // MovePosition.
        go.AddComponent<Rigidbody2D>();
        var shape = go.AddComponent<CircleCollider2D>();
        shape.isTrigger = true;
        shape.enabled = false;
        go.AddComponent<TrailRenderer>().enabled = false;
        var form = go.AddComponent<SpiritForm>();
        // Disabled, so Host sends it no Start, Update or FixedUpdate. Even when enabled it moves
        // only while isSpiritForm is true. Holding D and W then gives the normalized (0.71, 0.71)
        // times 6, about 4.24 units a second on each axis.
        form.enabled = false;
        form.speed = 6f;
        form.body = new GameObject("SpiritBody");
        form.body.transform.parent = go.transform;
        form.body.SetActive(false);
        return form;
    }

    /// <summary>A solid round body with a sound source, the base of units and enemies.</summary>
    public static GameObject Body(string name, string tag, Vector2 at)
    {
        var go = new GameObject(name) { tag = tag };
        go.transform.position = at;
        go.AddComponent<Rigidbody2D>();
        // A solid circle of radius 0.4. It is not a trigger, unlike the areas and bullets.
        go.AddComponent<CircleCollider2D>().radius = 0.4f;
        // This AudioSource is shared: movement, Legs and Gun all fetch it with GetComponent.
        go.AddComponent<AudioSource>();
        return go;
    }

    public static GameObject Unit(Vector2 at, PlayerStateManager.State state)
    {
        // The player and the ally both take the tag Player, so an enemy whose Eyes look for
        // "Player" can target either. Only the name tells them apart.
        GameObject go = Body(state == PlayerStateManager.State.bot ? "Ally" : "Player", "Player", at);
        go.AddComponent<PlayerStateManager>().state = state;
        var move = go.AddComponent<PlayerMoovement>();
        move.speed = 5f;
        // Reads cam, so Core must already have run.
        move.cam = cam;
        move.body = new GameObject("Body");
        move.body.transform.parent = go.transform;
        move.body.transform.localPosition = Vector3.zero;
        move.dustPrefab = dust;
        move.dustTransform = go.transform;
        move.audioSource = go.GetComponent<AudioSource>();
        move.footsteps = new[] { sound };

        var health = go.AddComponent<PlayerHealthSystem>();
        health.health = 100;
        // Host.Set writes the field by name whatever its access. It throws MissingFieldException
        // if no field of that name exists on the type or its base types.
        Host.Set(health, "healthBarPrefab", healthBar);
        health.deadBody = corpse;
        health.bloodBlastEffect = blood;
        // The player and the ally share this one ammo text and reload image.
        health.bulletCountText = ammoText.GetComponent<TextMeshProUGUI>();
        health.reloadImage = reloadImage;
        return go;
    }

    /// <summary>An ally unit in state bot that fights enemies with its own eyes, legs and gun.</summary>
    public static GameObject Ally(Vector2 at)
    {
        GameObject go = Unit(at, PlayerStateManager.State.bot);
        Eyes(go, "Enemy");
        Legs(go);
        Gun(go, allyBullet);
        return go;
    }

    public static GameObject Enemy(Vector2 at)
    {
        // An enemy is a Body without PlayerStateManager or PlayerMoovement. Eyes, Legs and Gun
        // drive it instead, and its EnemyHealthSustem starts at 50 rather than 100.
        GameObject go = Body("Enemy", "Enemy", at);
        Eyes(go, "Player");
        Legs(go);
        Gun(go, bullet);
        EnemyHealth(go);
        return go;
    }

    public static EnemyHealthSustem EnemyHealth(GameObject go)
    {
        var health = go.AddComponent<EnemyHealthSustem>();
        health.health = 50;
        Host.Set(health, "healthBarPrefab", healthBar);
        health.deadBody = corpse;
        health.bloodBlastEffect = blood;
        return health;
    }

    public static BotVision2D Eyes(GameObject go, string targetTag)
    {
        var vision = go.AddComponent<BotVision2D>();
        Host.Set(vision, "targetTag", targetTag);
        Host.Set(vision, "viewRadius", 14f);
        // 360 degrees covers every direction, so only distance and the Wall layer limit sight.
        Host.Set(vision, "viewAngle", 360f);
        // GetMask returns an int. It is boxed as LayerMask because FieldInfo.SetValue applies no
        // user-defined conversion.
        Host.Set(vision, "obstacleMask", (LayerMask)LayerMask.GetMask("Wall"));
        return vision;
    }

    public static BotActions2D Legs(GameObject go)
    {
        var actions = go.AddComponent<BotActions2D>();
        actions.dustPrefab = dust;
        actions.dustTransform = go.transform;
        actions.audioSource = go.GetComponent<AudioSource>();
        actions.footsteps = new[] { sound };
        return actions;
    }

    public static BotShoot Gun(GameObject go, GameObject bulletPrefab)
    {
        var gun = go.AddComponent<BotShoot>();
        // Enemies fire bullet and allies fire allyBullet. One hit prefab serves both for striking
        // an enemy and for striking anything else.
        Host.Set(gun, "bulletPrefab", bulletPrefab);
        Host.Set(gun, "enemyHitEffect", hit);
        Host.Set(gun, "objectHitEffect", hit);
        gun.audioSource = go.GetComponent<AudioSource>();
        gun.shootSounds = new[] { sound };
        gun.reloadSounds = new[] { sound };
        return gun;
    }
}
