// Stand-in for Unity's audio types and WWW (not Unity's code). There is no sound device: a source
// keeps its state and prints what it plays. A placeholder clip has no known length, so it plays
// until stopped; a clip with a length stops by itself unless it loops.
using System;
using System.IO;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }

    public class AudioClip : Object
    {
        public float length;
        public int frequency = 44100;
        public AudioDataLoadState loadState = AudioDataLoadState.Loaded;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop;
        float start, pausedAt = -1;
        bool playing;

        public bool isPlaying
        {
            get
            {
                if (playing && pausedAt < 0 && !loop && clip && clip.length > 0 && Time.time - start >= clip.length / Mathf.Max(pitch, 1e-3f)) playing = false;
                return playing && pausedAt < 0;
            }
        }
        /// <summary>Seconds into the clip.</summary>
        public float time
        {
            get { if (!playing) return 0; float t = (pausedAt >= 0 ? pausedAt : Time.time) - start; return clip && clip.length > 0 && loop ? t % clip.length : t; }
            set => start = (pausedAt >= 0 ? pausedAt : Time.time) - value;
        }
        public int timeSamples { get => clip ? (int)(time * clip.frequency) : 0; set => time = clip ? (float)value / clip.frequency : 0; }
        internal static void Print(Component src, string what, AudioClip c, float vol) =>
            Console.WriteLine("[Audio] " + src.name + " " + what + " " + (c ? c.name : "(no clip)") + " volume " + vol.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));

        public void Play()
        {
            playing = true; pausedAt = -1; start = Time.time;
            Print(this, loop ? "plays (loop)" : "plays", clip, volume);
        }
        public void Pause() { if (playing && pausedAt < 0) { pausedAt = Time.time; Print(this, "pauses", clip, volume); } }
        /// <summary>A one-shot does not touch the source's own clip or state.</summary>
        public void PlayOneShot(AudioClip c, float volumeScale = 1) => Print(this, "plays once", c, volume * volumeScale);
    }

    /// <summary>Reads local files (file:// addresses) only; there is no network here.</summary>
    public class WWW : CustomYieldInstruction
    {
        public readonly string url;
        public WWW(string url) { this.url = url; }
        string LocalPath => url.StartsWith("file://") ? url.Substring(7) : null;
        public bool isDone => true;
        public string error => LocalPath != null && File.Exists(LocalPath) ? null : "Cannot read " + url;
        public override bool keepWaiting => !isDone;
        public AudioClip GetAudioClip(bool threeD) => new AudioClip
        {
            name = Path.GetFileNameWithoutExtension(LocalPath ?? url),
            loadState = error == null ? AudioDataLoadState.Loaded : AudioDataLoadState.Failed
        };
    }
}
