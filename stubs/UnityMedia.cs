// Stand-in for Unity's textures, sprites, audio clips and web requests (UnityEngine,
// UnityEngine.Networking): PNGs decode with StbImageSharp, file:// WAVs with NAudio.
using System;
using System.Collections.Generic;
using System.IO;
using NAudio.Wave;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        private Color[] pixels;
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) { return pixels[y * width + x]; }
        public void Apply() { }

        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            // PNG rows run top-down, Unity's bottom-up.
            for (int i = 0; i < pixels.Length; i++)
            {
                int p = ((height - 1 - i / width) * width + i % width) * 4;
                pixels[i] = new Color(image.Data[p] / 255f, image.Data[p + 1] / 255f, image.Data[p + 2] / 255f, image.Data[p + 3] / 255f);
            }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        public bool SetData(float[] values, int offsetSamples) { Array.Copy(values, 0, data, offsetSamples, values.Length); return true; }
        public bool GetData(float[] values, int offsetSamples) { Array.Copy(data, offsetSamples, values, 0, values.Length); return true; }
    }

    public enum AudioType { WAV }

    public class AsyncOperation { }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, DataProcessingError }
        private readonly string uri;
        internal AudioClip clip;
        public Result result { get; private set; }
        public string error { get; private set; }

        internal UnityWebRequest(string uri) { this.uri = uri; }

        // The file is read at once; the coroutine goes on at the next frame.
        public AsyncOperation SendWebRequest()
        {
            string path = new Uri(uri).LocalPath;
            try
            {
                using (WaveFileReader reader = new WaveFileReader(path))
                {
                    ISampleProvider source = reader.ToSampleProvider();
                    List<float> all = new List<float>();
                    float[] buffer = new float[4096];
                    for (int n; (n = source.Read(buffer, 0, buffer.Length)) > 0;)
                        all.AddRange(new ArraySegment<float>(buffer, 0, n));
                    WaveFormat f = reader.WaveFormat;
                    clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), all.Count / f.Channels, f.Channels, f.SampleRate, false);
                    clip.SetData(all.ToArray(), 0);
                }
                result = Result.Success;
            }
            catch (Exception e)
            {
                result = Result.DataProcessingError;
                error = e.Message;
            }
            return new AsyncOperation();
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri); }
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) { return www.clip; }
    }
}
