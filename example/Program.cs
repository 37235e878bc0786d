// The start: plays the level from typed commands, one a line, and prints a status line after each.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

// Seed 0 makes the stub's Random give the same sequence every run, so the same commands give the
// same output.
UnityEngine.Random.InitState(0);
Host.Builder = Level.Build;
// Builder must be set first: Load calls it to build the scene, and the scene's behaviours wake on
// the first Step.
Host.Load("Level" + LevelManager.levelNum);

string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    string[] rest = words.Skip(1).ToArray();
    // Any word that is not a key name becomes KeyCode.None, which the hold and press branches
    // reject. For hold, the last word is the frame count, so keys[..^1] leaves it out.
    KeyCode[] keys = rest.Select(a => Enum.TryParse(a, true, out KeyCode key) ? key : KeyCode.None).ToArray();
    int frames = 0;
    float x = 0, y = 0;

    // For example, "hold d w 30" holds D and W for 30 frames and then releases all keys.
    if (words[0] == "hold" && rest.Length > 1 && !keys[..^1].Contains(KeyCode.None) && int.TryParse(rest[^1], out frames))
    {
        Host.Hold(keys[..^1]);
        Host.Step(frames);
        Host.Hold();
    }
    else if (words[0] == "press" && rest.Length == 1 && keys[0] != KeyCode.None)
    {
        Host.Press(keys[0]);
        Host.Step();
    }
    else if (words[0] == "mouse" && rest.Length == 2 && float.TryParse(rest[0], out x) && float.TryParse(rest[1], out y))
    {
        // Moves the pointer without stepping. It takes effect during the frames run by the next
        // command.
        Host.Mouse(x, y);
    }
    else if (words[0] == "wait" && rest.Length == 1 && int.TryParse(rest[0], out frames))
    {
        Host.Step(frames);
    }
    else
    {
        Console.WriteLine($"? can't read \"{line}\": use hold KEYS FRAMES, press KEY, mouse X Y or wait FRAMES");
        continue;
    }

    string unit = Level.player != null ? $"player {(Vector2)Level.player.transform.position} hp {Level.player.health}"
        : $"spirit {(Vector2)Level.spirit.transform.position}";
    string enemy = Level.enemy != null ? Level.enemy.health.ToString() : "dead";
    string ally = Level.ally != null ? Level.ally.health.ToString() : "dead";
    Console.WriteLine($"> frame {Time.frameCount} {SceneManager.GetActiveScene().name} | {unit} | enemy hp {enemy} | ally hp {ally} | dialogue \"{Level.dialogueText.text}\"");
}
