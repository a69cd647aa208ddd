using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using HermitBug;
using NAudio.Wave;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PluginFixture
{
    // Harmony patches the whole process and Plugin's fields are static, so one plug-in serves all.
    public readonly Plugin Plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    /// <summary>
    /// Copied at creation so the sound-file test can put the original chirps back after replacing
    /// them.
    /// </summary>
    public readonly AudioClip[] StartChitters = HermitBug.Plugin.Chitters;
    public readonly bool TrailDefault = HermitBug.Plugin.ScuttleTrail.Value;
}

public class PluginTests : IClassFixture<PluginFixture>
{
    private readonly PluginFixture start;
    private readonly Camera cam = new GameObject("Camera").AddComponent<Camera>();

    public PluginTests(PluginFixture start)
    {
        this.start = start;
        cam.transform.position = new Vector3(0f, 1f, 5f);
        StartOfRound.Instance = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        StartOfRound.Instance.activeCamera = cam;
    }

    private static HoarderBugAI Spawn()
    {
        HoarderBugAI bug = BugBody.Build().AddComponent<HoarderBugAI>();
        // Start adds the CrabVisual, whose first LateUpdate comes in the next frame.
        PlayerLoop.Frame(0.02f);
        PlayerLoop.Frame(0.02f);
        return bug;
    }

    /// <summary>
    /// Counts TrailBit components still listed as live; a destroyed one drops out only in the first
    /// frame at or after its end time.
    /// </summary>
    private static int TrailBits() => Object.FindObjectsOfType<TrailBit>().Length;

    [Fact]
    public void StartBuildsSpritesChirpsAndConfig()
    {
        Assert.All(new[] { Plugin.Front, Plugin.Back, Plugin.AngryFront, Plugin.AngryBack },
            s => Assert.Equal((24, 24f, new Vector2(0.5f, 0f)), (s.texture.height, s.pixelsPerUnit, s.pivot)));
        Assert.Equal(3, start.StartChitters.Length);
        // 8820 samples at 44100 Hz make each chirp 0.2 s long.
        Assert.All(start.StartChitters, c => Assert.Equal((8820, 44100), (c.samples, c.frequency)));
        Assert.False(start.TrailDefault);
    }

    [Fact]
    public void SoundFilesReplaceChirpsAndBadOnesAreSkipped()
    {
        HoarderBugAI bug = Spawn();
        string dir = Directory.CreateTempSubdirectory().FullName;
        using (WaveFileWriter w = new WaveFileWriter(Path.Combine(dir, "chitter1.wav"), new WaveFormat(22050, 1)))
            w.WriteSamples(new float[] { 0f, 0.5f, -0.5f }, 0, 3);
        // Text under a wav name makes the WAV reader throw, so this file must be logged and
        // skipped.
        File.WriteAllText(Path.Combine(dir, "chitter2.wav"), "no sound");
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        MethodInfo load = typeof(Plugin).GetMethod("LoadChitters", BindingFlags.Instance | BindingFlags.NonPublic);
        start.Plugin.StartCoroutine((IEnumerator)load.Invoke(start.Plugin, new object[] { dir }));
        for (int i = 0; i < 3; i++) PlayerLoop.Frame(0.02f);
        // Restored before the asserts, so a failing assertion cannot leave later tests with the
        // test chirps.
        Plugin.Chitters = start.StartChitters;

        // Only the three-sample file survives, and it reaches a bug spawned before loading.
        Assert.Equal(3, Assert.Single(bug.chitterSFX).samples);
        Assert.Contains("Could not load " + Path.Combine(dir, "chitter2.wav"), log.ToString());
    }

    [Fact]
    public void SpawnedBugGetsChirpsAndCrabVisual()
    {
        HoarderBugAI bug = Spawn();
        Assert.Same(Plugin.Chitters, bug.chitterSFX);
        Assert.Single(bug.transform.GetComponentsInChildren<CrabVisual>(true));
    }

    [Fact]
    public void CrabVisualPicksPoseScaleAndFlip()
    {
        HoarderBugAI bug = Spawn();
        SpriteRenderer sprite = bug.transform.GetComponentsInChildren<SpriteRenderer>(true)[0];
        // Only the skinned mesh on Model is hidden; the layer-14 ScanNode mesh and the sprite
        // listed after it stay on.
        Assert.Equal(new[] { true, false, false }, bug.transform.GetComponentsInChildren<Renderer>(true).Select(r => r.forceRenderingOff));
        Assert.Same(Plugin.Front, sprite.sprite);

        // A 180-degree yaw turns the bug away from the camera at z = 5, so it shows its back.
        bug.transform.rotation = Quaternion.LookRotation(new Vector3(0f, 0f, -1f));
        PlayerLoop.Frame(0.02f);
        Assert.Same(Plugin.Back, sprite.sprite);
        bug.currentBehaviourStateIndex = 2;
        PlayerLoop.Frame(0.02f);
        Assert.Same(Plugin.AngryBack, sprite.sprite);

        bug.transform.localScale = new Vector3(2f, 2f, 2f);
        bug.isEnemyDead = true;
        PlayerLoop.Frame(0.02f);
        Assert.True(sprite.flipY);
        Assert.Equal(1.2f, sprite.transform.position.y, 5);
        Assert.Equal(0.6f, sprite.transform.localScale.x, 5);

        // With no camera, or the camera straight above, the sprite keeps its last state.
        bug.isEnemyDead = false;
        StartOfRound.Instance.activeCamera = null;
        PlayerLoop.Frame(0.02f);
        cam.transform.position = new Vector3(0f, 10f, 0f);
        StartOfRound.Instance.activeCamera = cam;
        PlayerLoop.Frame(0.02f);
        // Still flipped although the bug is alive again, so neither frame changed the sprite.
        Assert.True(sprite.flipY);
    }

    [Fact]
    public void MovingLiveBugLeavesTrailThatVanishes()
    {
        Plugin.ScuttleTrail.Value = true;
        try
        {
            HoarderBugAI bug = Spawn();
            Walk(bug);
            Assert.True(TrailBits() > 0);
            // 41 more frames advance 0.82 s, long enough for every bit to end and leave the live
            // list.
            for (int i = 0; i < 41; i++) PlayerLoop.Frame(0.02f);
            Assert.Equal(0, TrailBits());

            bug.isEnemyDead = true;
            Walk(bug);
            Assert.Equal(0, TrailBits());
        }
        finally { Plugin.ScuttleTrail.Value = false; }
    }

    private static void Walk(HoarderBugAI bug)
    {
        for (int i = 0; i < 10; i++)
        {
            bug.transform.position += new Vector3(0.05f, 0f, 0f);
            PlayerLoop.Frame(0.02f);
        }
    }

    [Fact]
    public void HeartAndStarShapes()
    {
        Texture2D heart = Plugin.Heart.texture, star = Plugin.Star.texture;
        // The centre pixel is filled pink and the corner is transparent.
        Assert.Equal((new Color(1f, 0.35f, 0.6f), Color.clear), (heart.GetPixel(16, 16), heart.GetPixel(0, 0)));
        // One tip points up, so the top is filled and the bottom, between two tips, is not.
        Assert.Equal((new Color(1f, 0.85f, 0.2f), Color.clear), (star.GetPixel(16, 30), star.GetPixel(16, 2)));
    }

    [Fact]
    public void ChirpEnvelopeStartsEachHalfAtZero()
    {
        float[] s = new float[8820];
        start.StartChitters[0].GetData(s, 0);
        Assert.Equal(0f, s[0]);
        // Index 4410 is the middle of the 8820-sample chirp, where the second half begins.
        Assert.Equal(0f, s[4410]);
    }
}
