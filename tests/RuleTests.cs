// The rules, branches and error paths that the jobs rest on, grouped by the part that holds them.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class RuleTests
{
    const PlayerStateManager.State Bot = PlayerStateManager.State.bot;

    [Fact]
    public void Vision_AWallTheConeAndTheRadiusHideTargets()
    {
        Scene.New();
        BotVision2D vision = Level.Eyes(Level.Body("Bot", "Enemy", Vector2.zero), "Player");
        Host.Set(vision, "viewAngle", 90f);
        Host.Set(vision, "viewRadius", 5f);
        Level.Wall(new Vector2(2, 1), new Vector2(0.5f, 0.5f));
        Transform seen = Level.Body("Seen", "Player", new Vector2(3, 0)).transform;
        Level.Body("BehindWall", "Player", new Vector2(4, 2));
        Level.Body("Behind", "Player", new Vector2(-3, 0));
        Level.Body("PastRadius", "Player", new Vector2(5.2f, 0));
        // The cone is 90 degrees wide with radius 5, facing +x. (3, 0) is seen. (4, 2) is 26.6
        // degrees off the axis and 4.47 away, but the line to it crosses (2, 1), the wall's
        // center. (-3, 0) is 180 degrees off, and (5.2, 0) lies past the radius.
        Host.Step();
        Assert.Equal(new[] { seen }, vision.visibleTargets);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Vision_DetectedFiresOnceAndLostOnceWhenTheTargetLeaves(bool solidBot)
    {
        Scene.New();
        // A bot with no collider of its own finds nothing at all in its radius once the target leaves.
        GameObject bot = solidBot ? Level.Body("Bot", "Enemy", Vector2.zero) : new GameObject("Bot");
        BotVision2D vision = Level.Eyes(bot, "Player");
        Transform target = Level.Body("Target", "Player", new Vector2(3, 0)).transform;
        int detected = 0, lost = 0;
        // Each handler counts its calls, so the pairs check that a detection and a loss are each
        // reported once per change, not once per frame.
        vision.OnTargetDetected += t => detected++;
        vision.OnTargetLost += t => lost++;
        Scene.Seconds(1f);
        Assert.Equal((1, 0), (detected, lost));
        // x 30 takes the target out of view, and moving it back to 3 must report a second
        // detection.
        target.position = new Vector3(30, 0);
        Scene.Seconds(0.5f);
        Assert.Equal((1, 1), (detected, lost));
        target.position = new Vector3(3, 0);
        Scene.Seconds(0.2f);
        Assert.Equal((2, 1), (detected, lost));
    }

    /// <summary>
    /// Builds a bot whose patrol points are plain objects at the given positions, with a 0.2 second
    /// wait at each point.
    /// </summary>
    static BotActions2D PatrolBot(params Vector2[] points)
    {
        BotActions2D actions = Level.Legs(Level.Body("Bot", "Enemy", Vector2.zero));
        var transforms = new List<Transform>();
        foreach (Vector2 point in points)
        {
            var go = new GameObject("Point");
            go.transform.position = point;
            transforms.Add(go.transform);
        }
        Host.Set(actions, "patrolPoints", transforms);
        Host.Set(actions, "usePatrolPoints", true);
        Host.Set(actions, "waitAtPointTime", 0.2f);
        return actions;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Actions_PatrolPointsLoopOrEndInRandomPatrol(bool loop)
    {
        Scene.New();
        BotActions2D actions = PatrolBot(new Vector2(2, 0), new Vector2(2, 2));
        Host.Set(actions, "loopPatrolPoints", loop);
        // Starts with index 0 and records each change of the current patrol index over 300 steps.
        var visited = new List<int> { 0 };
        for (int i = 0; i < 300; i++)
        {
            Host.Step();
            if (visited[^1] != actions.CurrentPatrolIndex) visited.Add(actions.CurrentPatrolIndex);
        }
        // A looping route returns to 0 after 1. A non-looping one never changes index again after
        // 1 and leaves point patrol for random patrol.
        Assert.Equal(loop ? new[] { 0, 1, 0 } : new[] { 0, 1 }, visited.GetRange(0, loop ? 3 : visited.Count));
        Assert.Equal(loop, Scene.Get<bool>(actions, "isUsingPatrolPoints"));
    }

    [Fact]
    public void Actions_RandomPatrolPointsBehindAWallAreNotPicked()
    {
        Scene.New();
        BotActions2D actions = PatrolBot(new Vector2(3, 0), new Vector2(0, 3));
        Host.Set(actions, "randomizePatrolPoints", true);
        // The wall spans x -4 to 4 and y 1.75 to 2.25. It cuts the straight line to (0, 3) both
        // from the origin and from (3, 0), so (3, 0) must be the only patrol target ever held.
        Level.Wall(new Vector2(0, 2), new Vector2(8, 0.5f));
        var targets = new HashSet<Vector2>();
        for (int i = 0; i < 240; i++)
        {
            Host.Step();
            targets.Add(Scene.Get<Vector2>(actions, "patrolTarget"));
        }
        Assert.Equal(new[] { new Vector2(3, 0) }, targets);
    }

    [Fact]
    public void Actions_TheRememberedPlayerPositionIsVisitedAfterThePlayerLeaves()
    {
        Scene.New();
        GameObject bot = Level.Body("Bot", "Enemy", Vector2.zero);
        Level.Eyes(bot, "Player");
        Level.Legs(bot);
        Transform player = Level.Body("Player", "Player", new Vector2(4, 0)).transform;
        Scene.Seconds(1.5f);
        // The chase stops short of the player, so once the player jumps far away the bot must walk
        // on to the last seen spot (4, 0) within 90 steps.
        player.position = new Vector3(40, 0);
        bool reached = false;
        for (int i = 0; i < 90 && !reached; i++)
        {
            Host.Step();
            reached = Vector2.Distance(bot.transform.position, new Vector2(4, 0)) < 0.55f;
        }
        Assert.True(reached);
    }

    [Fact]
    public void Actions_DamageOutOfSightHoldsSearchesThenPatrolsButNotWithATargetInRange()
    {
        Scene.New();
        GameObject bot = Level.Body("Bot", "Enemy", Vector2.zero);
        Level.Eyes(bot, "Player");
        BotActions2D actions = Level.Legs(bot);
        Host.Step(10);
        // With no player around, the reaction first holds still, then turns to search, then ends,
        // and the bot resumes moving.
        actions.ReactToDamage();
        Scene.Seconds(0.3f);
        Assert.True(actions.IsReacting);
        Assert.Equal(Vector2.zero, actions.CurrentVelocity);
        float facing = bot.transform.rotation.eulerAngles.z;
        Scene.Seconds(0.5f);
        Assert.True(actions.IsReacting);
        Assert.NotEqual(facing, bot.transform.rotation.eulerAngles.z);
        // Steps until the reaction ends, at most 240, and one more step lets patrol begin.
        for (int i = 0; i < 240 && actions.IsReacting; i++) Host.Step();
        Host.Step();
        Assert.False(actions.IsReacting);
        Assert.True(actions.IsMoving());

        // A Player-tagged body 3 units away is in range, so a new ReactToDamage must not start a
        // reaction.
        Level.Body("Player", "Player", (Vector2)bot.transform.position + new Vector2(3, 0));
        Scene.Seconds(0.2f);
        actions.ReactToDamage();
        Assert.False(actions.IsReacting);
    }

    [Fact]
    public void Actions_ABotHeldAgainstAWallEscapesAnOpenWay()
    {
        Scene.New();
        // Behind its forward axis, so backing out is no way out.
        BotActions2D actions = PatrolBot(new Vector2(-4, 0));
        // The wall spans x -2 to -1 and y -3 to 3, across the bot's way to (-4, 0).
        Level.Wall(new Vector2(-1.5f, 0), new Vector2(1, 6));
        bool escaping = false;
        for (int i = 0; i < 180 && !escaping; i++)
        {
            Host.Step();
            // isEscaping must turn on within 180 steps, and five steps later the bot must have
            // moved more than 0.1 units from where it was stuck.
            escaping = Scene.Get<bool>(actions, "isEscaping");
        }
        Assert.True(escaping);
        Vector2 stuck = actions.transform.position;
        Host.Step(5);
        Assert.True(Vector2.Distance(stuck, actions.transform.position) > 0.1f);
    }

    /// <summary>
    /// Puts a gun firing the level's bullet on an enemy body at the origin, with vision for Player
    /// tags unless eyes is false.
    /// </summary>
    static BotShoot Gunner(bool eyes = true)
    {
        GameObject bot = Level.Body("Gunner", "Enemy", Vector2.zero);
        if (eyes) Level.Eyes(bot, "Player");
        return Level.Gun(bot, Level.bullet);
    }

    [Fact]
    public void Shoot_WaitsTheFirstShotDelayThenFiresEveryCooldownAndReloads()
    {
        Scene.New();
        BotShoot gun = Gunner();
        Host.Set(gun, "maxAmmo", 3);
        Level.Unit(new Vector2(5, 0), Bot);
        var shots = new List<float>();
        int reloads = 0;
        // Shot times come from Time.time, so the gaps between them give the cooldown.
        gun.OnShoot += t => shots.Add(Time.time);
        gun.OnReloadStart += () => reloads++;
        // No shot within 1.5 seconds. By 2.6 seconds, three shots about 0.5 seconds apart have
        // emptied the 3 rounds and reloading has begun. By 4.7 seconds one reload has finished and
        // a fourth shot has followed.
        Scene.Seconds(1.5f);
        Assert.Empty(shots);
        Scene.Seconds(1.1f);
        Assert.Equal(3, shots.Count);
        Assert.Equal(0.5f, shots[2] - shots[1], 1);
        Assert.True(gun.IsReloading());
        Scene.Seconds(2.1f);
        Assert.Equal((4, 1), (shots.Count, reloads));
    }

    [Fact]
    public void Shoot_AShotgunFiresBulletCountPelletsForOneRound()
    {
        Scene.New();
        BotShoot gun = Gunner();
        Host.Set(gun, "isShotgun", true);
        Host.Set(gun, "bulletCount", 4);
        Host.Set(gun, "spreadAngle", 0f);
        var unit = Level.Unit(new Vector2(5, 0), Bot).GetComponent<PlayerHealthSystem>();
        // Four pellets of 10 damage take 100 down to 60, while the ammo drops by only one round,
        // to 29.
        Scene.Seconds(1.7f);
        Assert.Equal(60, unit.health);
        Assert.Equal(29, gun.GetCurrentAmmo());
    }

    [Fact]
    public void Shoot_ASniperRayDealsDoubleDamageAndStopsAtAWall()
    {
        Scene.New();
        BotShoot gun = Gunner();
        Host.Set(gun, "isSniperRifle", true);
        Host.Set(gun, "spreadAngle", 0f);
        // Double the 10-point ray seen in the other shooting tests gives 20, leaving the near unit
        // at 80. The unit beyond the wall at x 5 keeps 100.
        var near = Level.Unit(new Vector2(3, 0), Bot).GetComponent<PlayerHealthSystem>();
        Level.Wall(new Vector2(5, 0), new Vector2(0.5f, 2));
        var far = Level.Unit(new Vector2(7, 0), Bot).GetComponent<PlayerHealthSystem>();
        Scene.Seconds(1.7f);
        Assert.Equal((80, 100), (near.health, far.health));
    }

    [Theory]
    [InlineData(5f, true)]
    [InlineData(1.5f, false)]
    public void Shoot_NoShotThroughAWallLayerOrInsideMinDistance(float distance, bool wall)
    {
        // In the first case a wall stands between the gun and a unit 5 away. In the second the
        // unit is 1.5 away with no wall. 2.5 seconds is well past the first shot at about 1.5
        // seconds seen elsewhere, so any shot that was allowed would be counted.
        Scene.New();
        BotShoot gun = Gunner(eyes: false);
        int shots = 0;
        gun.OnShoot += t => shots++;
        Level.Unit(new Vector2(distance, 0), Bot);
        if (wall) Level.Wall(new Vector2(2.5f, 0), new Vector2(0.5f, 2));
        Scene.Seconds(2.5f);
        Assert.Equal(0, shots);
    }

    [Fact]
    public void Dialogue_EDuringAnOpenDialogueDoesNotRestartIt()
    {
        Scene.New();
        Level.Dialogue(Vector2.zero, "Hello world");
        Level.Body("Player", "Player", Vector2.zero);
        Host.Step();
        // A second E ten steps later must neither restart nor finish the typing, so four letters
        // show rather than one.
        Host.Press(KeyCode.E);
        Host.Step(10);
        Host.Press(KeyCode.E);
        Host.Step();
        Assert.Equal("Hell", Level.dialogueText.text);
    }

    [Fact]
    public void GameManager_ChecksFromTheSecondFrameAndALossOutranksAWin()
    {
        Scene.New(checks: true);
        // The scene has no units and no enemies, so both a loss and a win hold. The loss takes
        // precedence: it reloads Level3 and keeps levelNum at 3, where a win would load the next
        // level.
        LevelManager.levelNum = 3;
        Host.Step();
        // No video after the first step, because the checks start on the second.
        Assert.False(Level.video.activeSelf);
        Host.Step();
        Assert.True(Level.video.activeSelf);
        Scene.Seconds(2.1f);
        Assert.Equal("Level3", SceneManager.GetActiveScene().name);
        Assert.Equal(3, LevelManager.levelNum);
    }

    [Fact]
    public void PlayerHealth_ABotUnitsDeathReleasesNoSpirit()
    {
        Scene.New();
        SpiritForm spirit = Level.Spirit();
        var ally = Level.Unit(Vector2.zero, Bot).GetComponent<PlayerHealthSystem>();
        Host.Step();
        ally.TakeDamage(100);
        Host.Step();
        // A bot unit's death leaves a corpse but keeps the spirit disabled and its body hidden.
        Assert.True(ally == null);
        Assert.NotNull(GameObject.FindGameObjectWithTag("Corpse"));
        Assert.False(spirit.enabled || spirit.isSpiritForm || spirit.body.activeSelf);
    }

    [Fact]
    public void Exit_TheLastExitGoesBackToLevel0()
    {
        Scene.New();
        LevelManager.levelNum = 2;
        string loaded = null;
        // The builder is handed the name of the scene to load, so the test can read it.
        Host.Builder = name => loaded = name;
        Level.Exit(Vector2.zero).isEnd = true;
        Level.Body("Player", "Player", Vector2.zero);
        Host.Step();
        Host.Press(KeyCode.E);
        // 1.1 seconds covers the fade seen in the exit job, after which the last exit loads Level0
        // and resets levelNum to 0.
        Scene.Seconds(1.1f);
        Assert.Equal(("Level0", 0), (loaded, LevelManager.levelNum));
    }

    [Fact]
    public void Bullet_FliesThroughVisionTriggersAndUntaggedCollidersAndStopsAtLet()
    {
        Scene.New();
        // A trigger tagged Enemy at x 2 and an untagged box at x 4 lie on the bullet's path. The
        // wall at x 8 is 1 wide, so it starts at 7.5.
        var sensor = new GameObject("VisionTrigger") { tag = "Enemy" };
        sensor.transform.position = new Vector2(2, 0);
        sensor.AddComponent<CircleCollider2D>().isTrigger = true;
        new GameObject("Crate").AddComponent<BoxCollider2D>().transform.position = new Vector2(4, 0);
        Level.Wall(new Vector2(8, 0), new Vector2(1, 4));
        GameObject bullet = Object.Instantiate(Level.bullet, Vector3.zero, Quaternion.identity);
        bullet.GetComponent<Bullet>().Init(Vector2.right);
        // At 20 units per second the bullet is at 6 after 0.3 seconds, having passed both
        // colliders. It reaches 7.5 at 0.375 seconds, so by 0.4 seconds it is destroyed.
        Scene.Seconds(0.3f);
        Assert.Equal(6f, bullet.transform.position.x, 2);
        Scene.Seconds(0.1f);
        Assert.True(bullet == null);
    }
}
