// Test helpers: a fresh scene for each test, and a look at a script's private state.
using System.Reflection;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class Scene
{
    /// <summary>An empty scene and the game's static state as at start; with the level's core
    /// (managers, camera, fade, UI, prefabs) unless asked not to, its win and loss checks off.</summary>
    public static void New(bool core = true, bool checks = false)
    {
        Host.Builder = null;
        Host.Load("Level0");
        Host.Hold();
        Host.Mouse(960, 540);
        LevelManager.levelNum = 0;
        DialogueSystem.isDialogue = false;
        PauseMenuManager.isScreenShake = true;
        Random.InitState(1);
        if (core)
        {
            Level.Core();
            Object.FindAnyObjectByType<GameManager>().enabled = checks;
        }
    }

    public static void Seconds(float seconds) => Host.Step((int)System.Math.Round(seconds * 60));

    public static T Get<T>(object target, string field) =>
        (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
}
