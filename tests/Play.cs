using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the example's own scenes through the engine stand-in, as the start does, and keeps
/// what the console shows.
/// </summary>
public static class Play {
    static StringWriter output = new StringWriter();

    public static string Text => output.ToString();
    public static GameManager Game => UnityEngine.Object.FindObjectOfType<GameManager>();
    static DialogManager Talks => UnityEngine.Object.FindObjectOfType<DialogManager>();
    public static bool Talking => Talks?.continueButton.gameObject.activeInHierarchy == true;
    public static bool Asking => Talks?.acceptButton.gameObject.activeInHierarchy == true;

    /// <summary>
    /// Loads the scene and runs its first frame (Awake and Start), Random seeded.
    /// </summary>
    public static void Scene(int scene, int seed = 1) {
        Program.Register();
        SceneManager.LoadScene(scene);
        Engine.Frame();
        output = new StringWriter();
        Console.SetOut(output);
        UnityEngine.Random.InitState(seed);
        Time.timeScale = 1f;
        Engine.quit = false;
        Engine.Frame();
    }

    /// <summary>
    /// Runs frames until done holds, answering talks with Continue and strangers with reply.
    /// </summary>
    public static bool Until(Func<bool> done, string reply = "Refuse", int frames = 40000) {
        for (int i = 0; i < frames && !done(); i++) {
            if (Talking || Asking) {
                Engine.Type(Talking ? "Continue" : reply);
            }
            Engine.Frame();
        }
        return done();
    }

    /// <summary>
    /// Types a line and runs the frame that takes it.
    /// </summary>
    public static void Type(string line) {
        Engine.Type(line);
        Engine.Frame();
    }

    public static void Frames(int frames) {
        Until(() => false, frames: frames);
    }
}
