/*
 * Replaces the hoarding bug's meshes with an upright, camera-facing crab sprite and gives it
 * procedurally built or file-loaded chirp sounds. Awake builds every sprite and the synthesized
 * clips before applying the Harmony patches, so the Start postfix can read them from the shared
 * static fields. The postfix swaps each bug's sounds and, only when all four pose sprites loaded,
 * attaches CrabVisual. CrabVisual then picks a pose every frame and can emit short-lived heart and
 * star sprites that TrailBit moves and removes. Sound files load later in a coroutine, which then
 * pushes the new clips onto bugs that already exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Networking;

namespace HermitBug
{
    [BepInPlugin("selririx.hermitbug", "HermitBug", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static Sprite Front, Back, AngryFront, AngryBack, Heart, Star;
        internal static AudioClip[] Chitters;
        internal static ConfigEntry<bool> ScuttleTrail;

        private void Awake()
        {
            string dir = Path.GetDirectoryName(Info.Location);
            Front = LoadSprite("front.png");
            Back = LoadSprite("back.png");
            AngryFront = LoadSprite("front_angry.png");
            AngryBack = LoadSprite("back_angry.png");
            ScuttleTrail = Config.Bind("Effects", "ScuttleTrail", false,
                "Set to true for a trail of hearts and stars.");
            // Classic heart curve (x²+y²−1)³ − x²y³ ≤ 0, scaled by 1.3 so the whole heart fits
            // inside the −1..1 square.
            Heart = MakeShape((u, v) =>
            {
                float a = u * 1.3f;
                float b = v * 1.3f;
                float c = a * a + b * b - 1f;
                return c * c * c - a * a * b * b * b <= 0f;
            }, new Color(1f, 0.35f, 0.6f));
            Star = MakeShape((u, v) =>
            {
                // Angle is measured from the +v axis and folded into a 72° sector, then mirrored
                // to 0..36°, so one edge test draws all five points with a tip pointing up.
                float corner = Mathf.Repeat(Mathf.Atan2(u, v), Mathf.PI / 2.5f);
                if (corner > Mathf.PI / 5f) corner = Mathf.PI / 2.5f - corner;
                // Inner vertex at radius 0.45 on the 36° line; the outer tip is at radius 1 on the
                // 0° line.
                float px = 0.45f * Mathf.Cos(Mathf.PI / 5f);
                float py = 0.45f * Mathf.Sin(Mathf.PI / 5f);
                float r = Mathf.Sqrt(u * u + v * v) * Mathf.Cos(corner);
                float s = Mathf.Sqrt(u * u + v * v) * Mathf.Sin(corner);
                // Keeps points on the centre's side of the edge from the tip (1,0) to the inner
                // vertex; the origin gives py > 0, so it is inside.
                return (px - 1f) * s - py * (r - 1f) >= 0f;
            }, new Color(1f, 0.85f, 0.2f));
            Chitters = new[] { MakeChirp(1800f), MakeChirp(2200f), MakeChirp(2600f) };
            new Harmony("selririx.hermitbug").PatchAll();
            Logger.LogInfo("HermitBug visual plugin initialized");
            StartCoroutine(LoadChitters(dir));
        }

        /// <summary>
        /// Returns null when the resource is absent, and the Start postfix then skips the crab
        /// visual entirely.
        /// </summary>
        private Sprite LoadSprite(string name)
        {
            byte[] data;
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
            {
                if (stream == null) { Logger.LogWarning("Not embedded: " + name); return null; }
                using (MemoryStream ms = new MemoryStream()) { stream.CopyTo(ms); data = ms.ToArray(); }
            }
            // LoadImage resizes this 2×2 placeholder to the image's real size.
            Texture2D tex = new Texture2D(2, 2);
            tex.LoadImage(data);
            // Pivot at bottom centre and pixels-per-unit equal to the height make the sprite
            // exactly one unit tall, standing on the bug's origin.
            return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0f), tex.height);
        }

        private static Sprite MakeShape(Func<float, float, bool> inside, Color color)
        {
            const int n = 32;
            Texture2D t = new Texture2D(n, n);
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    // Pixel centres map to −1..1; for example, x = 0 gives 0.5/32·2−1 = −0.96875.
                    float u = (x + 0.5f) / n * 2f - 1f;
                    float v = (y + 0.5f) / n * 2f - 1f;
                    t.SetPixel(x, y, inside(u, v) ? color : Color.clear);
                }
            t.Apply();
            // Pixels-per-unit n makes each shape one unit wide, so the trail's scale is its size
            // in world units.
            return Sprite.Create(t, new Rect(0, 0, n, n), new Vector2(0.5f, 0.5f), n);
        }

        private static AudioClip MakeChirp(float pitch)
        {
            const int rate = 44100;
            // 8820 samples at 44100 Hz is 0.2 s, played as two 0.1 s halves of 4410 samples each.
            const int length = 8820;
            float[] s = new float[length];
            float phase = 0f;
            for (int i = 0; i < length; i++)
            {
                float t = (float)(i % (length / 2)) / (length / 2);
                // Phase is accumulated rather than computed from i, so the rising frequency has no
                // jumps; with pitch 1800 each half sweeps from 1800 to 2700 Hz.
                phase += 2 * Mathf.PI * pitch * (1f + 0.5f * t) / rate;
                // The sin(πt) envelope is zero at each half's start and end, which hides the
                // frequency reset between halves.
                s[i] = Mathf.Sin(phase) * Mathf.Sin(Mathf.PI * t) * 0.6f;
            }
            AudioClip clip = AudioClip.Create("chirp", length, 1, rate, false);
            clip.SetData(s, 0);
            return clip;
        }

        private IEnumerator LoadChitters(string dir)
        {
            string[] files = Directory.GetFiles(dir, "chitter*.wav");
            List<AudioClip> clips = new List<AudioClip>();
            foreach (string file in files)
            {
                string uri = new Uri(file).AbsoluteUri;
                using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(uri, AudioType.WAV))
                {
                    yield return www.SendWebRequest();
                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        Logger.LogError("Could not load " + file + ": " + www.error);
                        // A failed file is only logged and skipped.
                        continue;
                    }
                    AudioClip clip = DownloadHandlerAudioClip.GetContent(www);
                    if (clip != null) clips.Add(clip);
                }
            }
            // When no file loads, the synthesized chirps from Awake stay in use.
            if (clips.Count > 0) Chitters = clips.ToArray();
            Logger.LogInfo("HermitBug loaded with " + Chitters.Length + " chitter sounds");
            // Bugs whose Start ran before loading finished still hold the old clips, so they are
            // updated here.
            foreach (HoarderBugAI bug in FindObjectsOfType<HoarderBugAI>())
                if (bug != null && Chitters.Length > 0) bug.chitterSFX = Chitters;
        }
    }

    [HarmonyPatch(typeof(HoarderBugAI), "Start")]
    internal static class BugStartPatch
    {
        private static void Postfix(HoarderBugAI __instance)
        {
            if (Plugin.Chitters != null && Plugin.Chitters.Length > 0)
                __instance.chitterSFX = Plugin.Chitters;
            if (Plugin.Front == null || Plugin.Back == null ||
                Plugin.AngryFront == null || Plugin.AngryBack == null) return;
            // Requiring all four pose sprites means LateUpdate never assigns a null pose.
            __instance.gameObject.AddComponent<CrabVisual>().Init(__instance);
        }
    }

    internal class CrabVisual : MonoBehaviour
    {
        private const float Height = 1.2f;
        private HoarderBugAI bug;
        private SpriteRenderer sprite;
        private Vector3 lastPos;
        private float nextPuff;

        public void Init(HoarderBugAI owner)
        {
            bug = owner;
            // Seeds the speed estimate so the first frame does not see a jump from the origin.
            lastPos = owner.transform.position;
            // Hide the model, but leave it active so Unity keeps its transforms updated.
            foreach (Renderer r in bug.GetComponentsInChildren<Renderer>(true))
                if (r.gameObject.layer != 14 && (r is SkinnedMeshRenderer || r is MeshRenderer))
                    r.forceRenderingOff = true;
            GameObject obj = new GameObject("HermitCrabSprite");
            obj.layer = 19;
            // worldPositionStays false puts the sprite at the bug's local origin; LateUpdate
            // overwrites the world placement anyway.
            obj.transform.SetParent(bug.transform, false);
            sprite = obj.AddComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Runs after movement and animation, so the sprite follows the bug's final position for
        /// the frame.
        /// </summary>
        private void LateUpdate()
        {
            Camera cam = StartOfRound.Instance?.activeCamera;
            if (cam == null || sprite == null) return;
            Transform t = sprite.transform;

            Vector3 toCam = cam.transform.position - bug.transform.position;
            toCam.y = 0f;
            // With the camera almost straight above, the flattened direction is near zero and
            // LookRotation would be unreliable, so the sprite is left as it was.
            if (toCam.sqrMagnitude < 0.001f) return;

            bool scuttling = !bug.isEnemyDead && bug.currentBehaviourStateIndex == 2;
            // Front pose when the camera is in the half-space ahead of the bug.
            bool faceFront = Vector3.Dot(bug.transform.forward, toCam) >= 0f;
            sprite.sprite = faceFront
                ? (scuttling ? Plugin.AngryFront : Plugin.Front)
                : (scuttling ? Plugin.AngryBack : Plugin.Back);

            Vector3 delta = bug.transform.position - lastPos;
            lastPos = bug.transform.position;
            delta.y = 0f;
            // Horizontal speed from this frame's displacement; the Max guards against a zero
            // deltaTime.
            float speed = delta.magnitude / Mathf.Max(Time.deltaTime, 0.0001f);
            if (Plugin.ScuttleTrail.Value && !bug.isEnemyDead && speed > 0.5f && Time.time >= nextPuff)
            {
                // Gives about 33 trail bits a second while in state 2 and about 12 otherwise.
                nextPuff = Time.time + (scuttling ? 0.03f : 0.08f);
                SpawnTrail(cam);
            }

            // Since toCam has no y, the sprite only turns about the vertical axis and stays
            // upright.
            t.rotation = Quaternion.LookRotation(toCam);
            Vector3 parent = bug.transform.lossyScale;
            // Dividing by the parent's world scale keeps the sprite Height units tall whatever the
            // bug's scale; a parent scale of 2 gives 0.6.
            t.localScale = new Vector3(Height / parent.x, Height / parent.y, 1f);
            sprite.flipY = bug.isEnemyDead;
            // Flipping mirrors the sprite about its bottom pivot, so the dead crab is raised by
            // Height to stay above the floor.
            t.position = bug.transform.position + Vector3.up * (bug.isEnemyDead ? Height : 0f);
        }

        private void SpawnTrail(Camera cam)
        {
            // Not parented to the bug, so bits stay where they spawned while the crab moves on.
            GameObject obj = new GameObject("TrailBit");
            obj.layer = 19;
            obj.transform.position = bug.transform.position
                + new Vector3(UnityEngine.Random.Range(-0.4f, 0.4f), 0.05f,
                              UnityEngine.Random.Range(-0.4f, 0.4f));
            // Faces the camera only as it was at spawn; the rotation is not updated afterwards.
            obj.transform.rotation = cam.transform.rotation;
            obj.transform.localScale = Vector3.one * UnityEngine.Random.Range(0.12f, 0.24f);
            SpriteRenderer r = obj.AddComponent<SpriteRenderer>();
            r.sprite = UnityEngine.Random.value < 0.5f ? Plugin.Heart : Plugin.Star;
            TrailBit bit = obj.AddComponent<TrailBit>();
            // Drifts mostly upward; over its 0.8 s life a bit rises 0.24 to 0.56 units.
            bit.velocity = new Vector3(UnityEngine.Random.Range(-0.2f, 0.2f),
                                       UnityEngine.Random.Range(0.3f, 0.7f),
                                       UnityEngine.Random.Range(-0.2f, 0.2f));
        }
    }

    internal class TrailBit : MonoBehaviour
    {
        public Vector3 velocity;
        private void Start()
        {
            Destroy(gameObject, 0.8f);
        }
        private void Update()
        {
            transform.position += velocity * Time.deltaTime;
        }
    }
}
