// One short test a job of the game, through its real scripts joined as a level joins them.
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class JobTests
{
    const PlayerStateManager.State Playable = PlayerStateManager.State.playable, Bot = PlayerStateManager.State.bot;

    [Fact]
    public void Job1_SteerMovesAtSpeedTurnsToTheMouseAndStepsOnlyWhenPlayable()
    {
        Scene.New();
        GameObject unit = Level.Unit(Vector2.zero, Playable);
        var move = unit.GetComponent<PlayerMoovement>();
        move.offset = -90f;
        move.dustInterval = 0.42f;
        Host.Mouse(960, 1080);
        Host.Step();
        // With an offset of -90, the expected rotation of 0 means the aim angle from the unit
        // toward this mouse point works out to 90 degrees, along +y.
        Assert.Equal(0f, move.body.transform.rotation.eulerAngles.z, 2);

        Host.Hold(KeyCode.W, KeyCode.D);
        Host.Step(61);
        Vector2 at = unit.transform.position;
        // 3.5355 is 5 divided by the square root of 2. With W and D held, the unit covers 5 units
        // along the diagonal, split evenly between x and y.
        Assert.Equal(3.5355f, at.x, 2);
        Assert.Equal(at.x, at.y, 3);
        // Three clips fit the 0.42 second interval over one second of walking, at about 0, 0.42
        // and 0.84 seconds.
        Assert.Equal(3, move.audioSource.played.Count);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Dust"));

        // Once the state leaves playable, the keys that are still held must not move the unit at
        // all.
        unit.GetComponent<PlayerStateManager>().state = Bot;
        Host.Step(30);
        Assert.Equal(at, (Vector2)unit.transform.position);
    }

    [Fact]
    public void Job2_CutsceneWalkIsFrozenWhileADialogueIsOpen()
    {
        Scene.New();
        var hero = new GameObject("Hero");
        hero.AddComponent<Rigidbody2D>();
        var walk = hero.AddComponent<CutscenePlayerController>();
        walk.speed = 4f;
        walk.cam = Level.cam;
        walk.body = hero;
        Host.Hold(KeyCode.D);
        Host.Step(61);
        // With speed 4, an expected x of 4 means these 61 steps amount to one second of movement.
        Assert.Equal(4f, hero.transform.position.x, 2);

        // Only the static flag is set, with no panel opened. x is sampled one step later, and 30
        // further steps must leave it unchanged.
        DialogueSystem.isDialogue = true;
        Host.Step();
        float x = hero.transform.position.x;
        Host.Step(30);
        Assert.Equal(x, hero.transform.position.x);
    }

    [Fact]
    public void Job3_TalkShowsTheMarkTypesEachPhraseAndCloses()
    {
        Scene.New();
        DialogueTrigger trigger = Level.Dialogue(new Vector2(3, 0), "Hi there", "Bye");
        GameObject unit = Level.Body("Player", "Player", Vector2.zero);
        Host.Step();
        // Moving the body onto the trigger between steps makes the next physics pass record a new
        // overlapping pair and send OnTriggerEnter2D, which shows the mark. Moving it back later
        // sends OnTriggerExit2D, which hides it.
        unit.transform.position = new Vector3(3, 0);
        Host.Step();
        Assert.True(trigger.triggerMark.activeSelf);

        Host.Press(KeyCode.E);
        Host.Step();
        DialogueSystem system = DialogueSystem.Instance;
        Assert.True(system.dialogPanel.activeSelf);
        // Typing starts on the first frame with one letter, and half a second is enough to finish
        // all eight characters of the first phrase.
        Assert.Equal("H", Level.dialogueText.text);
        Scene.Seconds(0.5f);
        Assert.Equal("Hi there", Level.dialogueText.text);
        Assert.Equal(7, system.audioSource.played.Count);

        // Space on a finished phrase moves to the next phrase and types it from its first letter.
        // Space while a phrase is still typing completes it at once. Space after the last phrase
        // closes the panel and clears the flag.
        Host.Press(KeyCode.Space);
        Host.Step();
        Assert.Equal("B", Level.dialogueText.text);
        Host.Press(KeyCode.Space);
        Host.Step();
        Assert.Equal("Bye", Level.dialogueText.text);
        Host.Press(KeyCode.Space);
        Host.Step();
        Assert.False(system.dialogPanel.activeSelf);
        Assert.False(DialogueSystem.isDialogue);

        unit.transform.position = Vector3.zero;
        Host.Step();
        Assert.False(trigger.triggerMark.activeSelf);
    }

    [Fact]
    public void Job4_SeeTaggedTargetsWithTheClosestFirst()
    {
        Scene.New();
        BotVision2D vision = Level.Eyes(Level.Body("Bot", "Enemy", Vector2.zero), "Player");
        Transform near = Level.Body("Near", "Player", new Vector2(3, 0)).transform;
        Level.Body("Far", "Player", new Vector2(0, -6));
        Level.Body("Crate", "Untagged", new Vector2(2, 2));
        Host.Step();
        // Both Player-tagged bodies count, at distances 3 and 6, while the untagged crate does
        // not; the one at (3, 0) is closest.
        Assert.Equal(2, vision.visibleTargets.Count);
        Assert.Same(near, vision.GetClosestTarget());
        Assert.Contains(vision.GetRandomTarget(), vision.visibleTargets);
    }

    [Fact]
    public void Job5_ChaseTheNearestVisibleTargetAndStopAtStopDistance()
    {
        Scene.New();
        GameObject bot = Level.Body("Bot", "Enemy", Vector2.zero);
        Level.Eyes(bot, "Player");
        BotActions2D actions = Level.Legs(bot);
        Transform target = Level.Body("Target", "Player", new Vector2(5, 0)).transform;
        // This body is 7 away, farther than the target at 5, so the chase must pick the target.
        Level.Body("Farther", "Player", new Vector2(-7, 0));
        Scene.Seconds(2.5f);
        Assert.True(actions.IsChasing);
        Assert.Same(target, actions.CurrentTarget);
        // Stopping leaves the bot between 1.4 and 1.5 units from the target with zero velocity, so
        // the stop distance lies in that band.
        Assert.InRange(Vector2.Distance(bot.transform.position, target.position), 1.4f, 1.5f);
        Assert.Equal(Vector2.zero, actions.CurrentVelocity);
    }

    [Fact]
    public void Job6_ShootTurnsToTheTargetAndItsRayHurtsAUnit()
    {
        Scene.New();
        GameObject bot = Level.Body("Gunner", "Enemy", Vector2.zero);
        Level.Eyes(bot, "Player");
        Level.Gun(bot, Level.bullet);
        var unit = Level.Unit(new Vector2(0, 5), Bot).GetComponent<PlayerHealthSystem>();
        Scene.Seconds(1f);
        // The unit at (0, 5) lies straight up from the gunner, which is a z rotation of 90
        // degrees.
        Assert.Equal(90f, bot.transform.rotation.eulerAngles.z, 1);
        Assert.Equal(100, unit.health);

        // By 1.6 seconds one 10-point hit has landed while the bullet still exists. The first shot
        // comes after 1.5 seconds, and at the 20 units per second the bullet test measures, the
        // bullet can have covered at most about 2 of the 5 units, so the damage comes from the
        // ray.
        Scene.Seconds(0.6f);
        Assert.Equal(90, unit.health);
        Assert.NotNull(Object.FindAnyObjectByType<Bullet>());
        Assert.NotNull(GameObject.FindGameObjectWithTag("Hit"));
    }

    [Fact]
    public void Job7_AnAllyBulletFliesAtItsSpeedAndDamagesTheEnemyItHits()
    {
        Scene.New();
        GameObject ally = Level.Unit(Vector2.zero, Bot);
        Level.Eyes(ally, "Enemy");
        Level.Gun(ally, Level.allyBullet);
        EnemyHealthSustem enemy = Level.EnemyHealth(Level.Body("Enemy", "Enemy", new Vector2(6, 0)));
        // At 1.6 seconds the bullet is in flight and the enemy still has 50. Covering 6 units at
        // 20 per second takes 0.3 seconds, after which the enemy has lost 10 and the bullet is
        // gone, so this bullet deals its damage on contact.
        Scene.Seconds(1.6f);
        var bullet = Object.FindAnyObjectByType<AllyBullet>();
        Assert.Equal(20f, bullet.GetComponent<Rigidbody2D>().linearVelocity.magnitude, 3);
        Assert.Equal(50, enemy.health);

        Scene.Seconds(0.3f);
        Assert.Equal(40, enemy.health);
        Assert.Null(Object.FindAnyObjectByType<AllyBullet>());
    }

    [Fact]
    public void Job8_EnemyDamageLowersTheBarAndDeathLeavesACorpseAndCountsDown()
    {
        Scene.New();
        GameObject go = Level.Enemy(new Vector2(4, 0));
        var health = go.GetComponent<EnemyHealthSustem>();
        var gm = Object.FindAnyObjectByType<GameManager>();
        // Two steps pass before the count is read, as the manager checks from the second frame.
        Host.Step(2);
        Assert.Equal(1, gm.enemyCount);
        var bar = Object.FindAnyObjectByType<HealthBar>();
        Assert.Equal(go.transform.position.y + 1.5f, bar.transform.position.y, 3);

        health.TakeDamage(20);
        // 20 damage leaving a fill of 0.6 means a maximum health of 50: (50 - 20) / 50 = 0.6.
        Assert.Equal(0.6f, bar.fill.fillAmount, 3);
        Assert.True(go.GetComponent<BotActions2D>().IsReacting);

        health.TakeDamage(30);
        Host.Step();
        Assert.True(health == null);
        Assert.True(bar == null);
        Assert.Equal(0, gm.enemyCount);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Corpse"));
        Assert.NotNull(GameObject.FindGameObjectWithTag("Blood"));
    }

    [Fact]
    public void Job9_TheSteeredUnitsDeathHandsControlToTheSpirit()
    {
        Scene.New();
        SpiritForm spirit = Level.Spirit();
        var unit = Level.Unit(new Vector2(3, 2), Playable).GetComponent<PlayerHealthSystem>();
        // Pointing the follow camera at the unit lets the test check that death moves the camera
        // to the spirit.
        Level.follow.playerTransform = unit.transform;
        var gm = Object.FindAnyObjectByType<GameManager>();
        Host.Step();
        Assert.Equal(1, gm.unitsCount);

        unit.TakeDamage(100);
        Host.Step();
        Assert.Equal(0, gm.unitsCount);
        // The spirit appears where the unit died, at (3, 2).
        Assert.Equal(new Vector2(3, 2), (Vector2)spirit.transform.position);
        Assert.True(spirit.enabled && spirit.isSpiritForm && spirit.body.activeSelf);
        Assert.True(spirit.GetComponent<Collider2D>().enabled && spirit.GetComponent<TrailRenderer>().enabled);
        Assert.Same(spirit.transform, Level.follow.playerTransform);
        Assert.False(Level.ammoText.activeSelf || Level.reloadImage.activeSelf);

        Host.Hold(KeyCode.D);
        Host.Step(61);
        // From x 3, one second with D held reaches 9, a spirit speed of 6 units per second, and
        // the camera keeps the same x.
        Assert.Equal(9f, spirit.transform.position.x, 2);
        Assert.Equal(spirit.transform.position.x, Level.follow.transform.position.x, 3);
    }

    [Fact]
    public void Job10_WinShowsTheVideoThenLoadsTheNextLevel()
    {
        Scene.New(checks: true);
        Level.Unit(Vector2.zero, Bot);
        EnemyHealthSustem enemy = Level.EnemyHealth(Level.Body("Enemy", "Enemy", new Vector2(5, 0)));
        Host.Step(2);
        // 50 damage kills the only enemy, as in the bar test, while one unit stays alive, which
        // counts as a win.
        enemy.TakeDamage(50);
        Host.Step(2);
        Assert.True(Level.video.activeSelf);
        // The next level loads between 1.9 and 2.1 seconds after this point.
        Scene.Seconds(1.9f);
        Assert.Equal("Level0", SceneManager.GetActiveScene().name);
        Scene.Seconds(0.2f);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job11_EAtTheExitFadesOutThenLoadsTheNextLevel()
    {
        Scene.New();
        Exit exit = Level.Exit(Vector2.zero);
        Level.Body("Player", "Player", new Vector2(0.5f, 0));
        Host.Step();
        Assert.True(exit.triggerMark.activeSelf);

        Host.Press(KeyCode.E);
        Host.Step(30);
        // After 30 steps the fade is about halfway. The 32 further steps complete it and load the
        // next level.
        Assert.InRange(FadeScreen.Instance.fadeImage.color.a, 0.4f, 0.6f);
        Assert.Equal("Level0", SceneManager.GetActiveScene().name);
        Host.Step(32);
        Assert.Equal("Level1", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void Job12_ShakeJittersTheCameraAndPutsItBackOnlyWhileShakeIsOn()
    {
        Scene.New();
        Host.Step();
        Transform cam = Level.cam.transform;
        // The shake moves the camera at once, within 0.5 on x. As the camera is back at 0 after
        // 0.25 seconds, 0.2 is the duration and 0.5 the range.
        CameraShake.Instance.Shake(0.2f, 0.5f);
        Assert.NotEqual(Vector3.zero, cam.localPosition);
        Assert.InRange(cam.localPosition.x, -0.5f, 0.5f);
        Scene.Seconds(0.25f);
        Assert.Equal(Vector3.zero, cam.localPosition);

        // With the static screen-shake option off, the same call must leave the camera still.
        PauseMenuManager.isScreenShake = false;
        CameraShake.Instance.Shake(0.2f, 0.5f);
        Host.Step();
        Assert.Equal(Vector3.zero, cam.localPosition);
    }

    [Fact]
    public void Job13_DestroyerRemovesTheObjectTimeSecondsAfterStart()
    {
        Scene.New(core: false);
        var destroyer = new GameObject("Effect").AddComponent<Destroyer>();
        destroyer.time = 0.5f;
        // With time 0.5, the object survives 30 steps and is gone after 32, which pins the removal
        // to those two steps.
        Host.Step(30);
        Assert.True(destroyer != null);
        Host.Step(2);
        Assert.True(destroyer == null);
    }
}
