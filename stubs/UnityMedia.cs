// Stand-in for Unity's textures, sprites, audio clips and web requests: PNGs decode with
// StbImageSharp, file:// WAVs with NAudio.
using System;
using System.IO;
using NAudio.Wave;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture2D : Object
    {
        private Color[] pixels;
        public int width;
        public int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color) { pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        public void Apply() { }

        /// <summary>
        /// Decoding only checks the data and sets the size: every pixel is reset to clear, unlike
        /// Unity, which fills the texture with the decoded image.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult image;
            try { image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Vector2 pivot;
        public float pixelsPerUnit;

        /// <summary>
        /// rect is ignored and pivot keeps the normalized value passed in, whereas Unity's
        /// Sprite.pivot reports it in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class AudioClip : Object
    {
        private float[] data;
        public int samples;
        public int frequency;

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
        public enum Result { Success, DataProcessingError }
        private readonly string uri;
        internal AudioClip clip;
        public Result result;
        public string error;

        internal UnityWebRequest(string uri) { this.uri = uri; }

        // The file is read at once; the coroutine goes on at the next frame.
        public AsyncOperation SendWebRequest()
        {
            string path = new Uri(uri).LocalPath;
            try
            {
                using (WaveFileReader reader = new WaveFileReader(path))
                {
                    WaveFormat f = reader.WaveFormat;
                    float[] all = new float[reader.SampleCount * f.Channels];
                    reader.ToSampleProvider().Read(all, 0, all.Length);
                    clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), (int)reader.SampleCount, f.Channels, f.SampleRate, false);
                    clip.SetData(all, 0);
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
        /// <summary>
        /// audioType is ignored; every file is read as WAV.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => new UnityWebRequest(uri);
    }

    public static class DownloadHandlerAudioClip
    {
        public static AudioClip GetContent(UnityWebRequest www) => www.clip;
    }
}
