// Stand-in for the Cardboard VR SDK (not Google's code): the headset's state (VR mode, display
// options, the trigger button, the head pose the host reports) and CardboardAudioSource, which
// prints what it plays like the engine's AudioSource.
using UnityEngine;

public class Cardboard
{
    public static readonly Cardboard SDK = new Cardboard();

    public bool VRModeEnabled, EnableAlignmentMarker, DistortionCorrection, AutoDriftCorrection,
        ElectronicDisplayStabilization, HighResolution;
    public float StereoScreenScale;
    /// <summary>True during the frame the headset button is pressed: the host sets it, the end of
    /// the next frame clears it.</summary>
    public bool Triggered;
    /// <summary>Head pose the device reports, relative to the last recenter (the host's look command sets it).</summary>
    public Quaternion HeadRotation;

    Cardboard()
    {
        EngineHost.FrameEnded += () => Triggered = false;
        EngineHost.Resetting += Defaults;
        Defaults();
    }
    void Defaults()
    {
        VRModeEnabled = EnableAlignmentMarker = DistortionCorrection = AutoDriftCorrection = true;
        ElectronicDisplayStabilization = HighResolution = Triggered = false;
        StereoScreenScale = 1;
        HeadRotation = Quaternion.identity;
    }

    /// <summary>Zeroes the head's yaw, keeping its pitch and roll.</summary>
    public void Recenter()
    {
        Vector3 e = HeadRotation.eulerAngles;
        HeadRotation = Quaternion.Euler(e.x, 0, e.z);
    }
}

public static class CardboardControl
{
    /// <summary>The SDK would fetch a fresh head pose here; the host sets Cardboard.SDK.HeadRotation
    /// directly, so there is nothing to fetch.</summary>
    public static void RequestHeadUpdate() { }
}

public class CardboardAudioSource : MonoBehaviour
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
    void Print(string what, AudioClip c, float vol) => AudioSource.Print(this, what, c, vol);

    public void Play() { playing = true; pausedAt = -1; start = Time.time; Print(loop ? "plays (loop)" : "plays", clip, volume); }
    /// <summary>Pausing a paused source does nothing; Play resumes from the start.</summary>
    public void Pause() { if (playing && pausedAt < 0) { pausedAt = Time.time; Print("pauses", clip, volume); } }
    public void Stop() { if (playing) Print("stops", clip, volume); playing = false; pausedAt = -1; }
    public void PlayOneShot(AudioClip c) => PlayOneShot(c, 1);
    public void PlayOneShot(AudioClip c, float volumeScale) => Print("plays once", c, volume * volumeScale);
}
