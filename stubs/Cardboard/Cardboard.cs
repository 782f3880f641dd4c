// Stand-in for the Cardboard VR SDK (not Google's code): the headset's state (VR mode, display
// options, the trigger button, the head pose the host reports) and CardboardAudioSource, which
// plays through the engine's AudioSource.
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

/// <summary>The SDK's spatialized source: here it plays through the AudioSource beside it.</summary>
[RequireComponent(typeof(AudioSource))]
public class CardboardAudioSource : MonoBehaviour
{
    AudioSource Source => GetComponent<AudioSource>();
    public void Play() => Source.Play();
    public void Pause() => Source.Pause();
    public void PlayOneShot(AudioClip c) => Source.PlayOneShot(c);
}
