// Does the loader's and the game's part: loads the plug-in from a game folder (the argument, else
// the working directory), walks a hoarding bug past the camera and prints what the plug-in shows.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using UnityEngine;

Directory.SetCurrentDirectory(args.Length > 0 ? args[0] : ".");
// Takes the first type from any DLL under BepInEx/plugins that subclasses BaseUnityPlugin and
// carries BepInPlugin; First throws if there is none.
Type pluginType = Directory.GetFiles(Path.Combine("BepInEx", "plugins"), "*.dll", SearchOption.AllDirectories)
    .SelectMany(f => Assembly.LoadFrom(Path.GetFullPath(f)).GetTypes())
    .First(t => t.IsSubclassOf(typeof(BaseUnityPlugin)) && t.GetCustomAttribute<BepInPlugin>() != null);
new GameObject("BepInEx_Manager").AddComponent(pluginType);

Camera cam = new GameObject("Camera").AddComponent<Camera>();
cam.transform.position = new Vector3(0f, 1.5f, 6f);
StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
StartOfRound.Instance.activeCamera = cam;

GameObject body = BugBody.Build();
// Collected before HoarderBugAI is added, so this lists only the Model and ScanNode renderers and
// not the sprite that appears later.
Renderer[] meshes = body.transform.GetComponentsInChildren<Renderer>(true);
HoarderBugAI bug = body.AddComponent<HoarderBugAI>();

Phase("walks towards the camera", new Vector3(0f, 0f, 1f), 0, false);
Phase("walks away", new Vector3(0f, 0f, -1f), 0, false);
Phase("scuttles", new Vector3(3f, 0f, 0f), 2, false);
Phase("dies", new Vector3(0f, 0f, 0f), 2, true);

void Phase(string name, Vector3 velocity, int state, bool dead)
{
    bug.currentBehaviourStateIndex = state;
    bug.isEnemyDead = dead;
    if (velocity.sqrMagnitude > 0f) body.transform.rotation = Quaternion.LookRotation(velocity);
    // 25 frames of 0.02 s make half a second, so scuttling at 3 units per second moves the body
    // 1.5 units per phase.
    for (int i = 0; i < 25; i++)
    {
        body.transform.position += velocity * 0.02f;
        PlayerLoop.Frame(0.02f);
    }
    SpriteRenderer sprite = body.transform.GetComponentsInChildren<SpriteRenderer>(true)[0];
    Transform t = sprite.transform;
    string pose = new[] { "Front", "Back", "AngryFront", "AngryBack" }
        .First(f => pluginType.GetField(f, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null) == sprite.sprite);
    Console.WriteLine($"Bug {name}: pose {pose}, sprite at {t.position} facing {t.forward}, scale {t.localScale}, flipY {sprite.flipY}");
    Console.WriteLine($"  hidden: {string.Join(", ", meshes.Select(r => r.gameObject.name + " " + r.forceRenderingOff))};"
        + $" chitters: {bug.chitterSFX.Length} ({string.Join(", ", bug.chitterSFX.Select(c => c.name))});"
        + $" trail bits alive: {UnityEngine.Object.FindObjectsOfType<GameObject>().Count(g => g.name == "TrailBit")}");
}
