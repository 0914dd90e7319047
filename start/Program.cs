// The program's start. Unity is the host of this code; here a console program plays the player's part:
// it registers a builder for each scene that the code loads, loads "start" (or the scene named by the second
// argument) and runs the frame loop for the number of frames given by the first. Each builder creates the
// scene's GameObjects with the project's own MonoBehaviours; a class that is not in the build yet is named in
// the log and skipped.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    // scene name -> its objects: "object name: Component, Component; child name: Component"
    static readonly string[][] Scenes =
    {
        new[] { "start", "StartGame: StartGame" },
        new[] { "VizIntro", "UI Root: UIRoot, AudioSource; SoundObjectForUI: AudioSource", "UI Camera: Camera, UICamera", "Intro: IntroModeController" },
        new[] { "init", "UI Root: UIRoot, AudioSource; SoundObjectForUI: AudioSource", "UI Camera: Camera, UICamera", "PlayerContext: PlayerContext, DontDestroyThisOnLoad", "Server: WSrvClient, WServerThread, DontDestroyThisOnLoad" },
        new[] { "loading", "Loader: FreeSpaceLoader" },
        new[] { "fsp_base", "FreeSpaceLevel: FreeSpaceLevel", "Main Camera: Camera, FreeSpaceCamera, ActionScreenCamera", "Environment: EnvironmentParams", "Sound: SoundManager, AudioSource" },
        new[] { "battle", "Battle: BattleInstance, BattleModeController", "Main Camera: Camera" },
        new[] { "arena", "Battle: BattleInstance, BattleModeController", "Main Camera: Camera" },
        new[] { "mining", "Mining: MiningInstance", "Main Camera: Camera" },
    };

    public static int Main(string[] args)
    {
        int frames = args.Length > 0 ? int.Parse(args[0]) : 300;
        var resources = Path.Combine(AppContext.BaseDirectory, "Resources");
        if (Directory.Exists(resources))
            EngineHost.ResourcesPath = resources;
        foreach (var scene in Scenes)
        {
            var objects = scene;
            EngineHost.RegisterScene(scene[0], () => Build(objects));
        }
        Application.LoadLevel(args.Length > 1 ? args[1] : "start");
        EngineHost.RunFrames(frames);
        Debug.Log("ran " + Time.frameCount + " frames; level: " + Application.loadedLevelName);
        return 0;
    }

    static void Build(string[] scene)
    {
        Debug.Log("level " + scene[0]);
        for (int i = 1; i < scene.Length; i++)
        {
            GameObject parent = null;
            foreach (var part in scene[i].Split(';'))
            {
                var nameAndTypes = part.Split(':');
                var go = new GameObject(nameAndTypes[0].Trim());
                if (parent != null)
                    go.transform.parent = parent.transform;
                else
                    parent = go;
                foreach (var typeName in nameAndTypes[1].Split(','))
                {
                    var type = Type.GetType(typeName.Trim() + ", Game") ?? Type.GetType("UnityEngine." + typeName.Trim() + ", UnityEngine");
                    if (type == null)
                        Debug.Log("scene " + scene[0] + ": " + typeName.Trim() + " is not in the build yet");
                    else
                        go.AddComponent(type);
                }
            }
        }
    }
}
