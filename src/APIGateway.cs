using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

/// <summary>
/// The game's one door to the engine and to the Cardboard SDK.
/// </summary>
public static class APIGateway {
    private static AudioSource sfx;

    #region Unity
    public static string UnityLevelName() {
        return SceneManager.GetActiveScene().name;
    }

    public static int UnityLoadedScene() {
        return SceneManager.GetActiveScene().buildIndex;
    }

    public static void UnityStartScene(int i) {
        SceneManager.LoadScene(i);
    }

    public static AsyncOperation UnityStartSceneAsync(int i, ThreadPriority priority) {
        Application.backgroundLoadingPriority = priority;
        return SceneManager.LoadSceneAsync(i);
    }

    public static TextAsset UnityLoadTextAsset(string path) {
        return Resources.Load<TextAsset>(path);
    }

    public static bool UnityTextAssetExists(string path) {
        return Resources.Load<TextAsset>(path) != null;
    }

    public static AudioClip UnityLoadAudioClip(string path) {
        return Resources.Load<AudioClip>(path);
    }

    public static Sprite UnityLoadSprite(string path) {
        return Resources.Load<Sprite>(path);
    }

    public static T UnityLoadScriptableObject<T>(string path) where T : ScriptableObject {
        return Resources.Load<T>(path);
    }

    public static Object UnityGetObject(string path) {
        return Resources.Load(path);
    }

    /// <summary>
    /// A new instance of the prefab at that Resources path.
    /// </summary>
    public static GameObject UnityGetInstance(string prefab) {
        return Object.Instantiate(Resources.Load<GameObject>(prefab));
    }

    /// <summary>
    /// A new empty object under parent, at the given local position and rotation (euler angles).
    /// </summary>
    public static GameObject UnityInstanciate(string name, Transform parent, Vector3 position, Vector3 rotation) {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        go.transform.localEulerAngles = rotation;
        return go;
    }

    /// <summary>
    /// No cast or received shadow, no light or reflection probes.
    /// </summary>
    public static void UnityNoShadowNoProbe(Renderer r) {
        r.shadowCastingMode = ShadowCastingMode.Off;
        r.receiveShadows = false;
        r.lightProbeUsage = LightProbeUsage.Off;
        r.reflectionProbeUsage = ReflectionProbeUsage.Off;
    }

    public static void UnityExit() {
        Application.Quit();
    }

    public static bool UnityIsPlaying() {
        return Application.isPlaying;
    }

    public static void UnityVibrate() {
        Handheld.Vibrate();
    }

    public static void UnityDisableScreenTimeOut() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    /// <summary>
    /// Low textures: half-size mipmaps.
    /// </summary>
    public static void UnityLowTexture(bool b) {
        QualitySettings.masterTextureLimit = b ? 1 : 0;
    }

    public static void UnitySetHardwareAA(int samples) {
        QualitySettings.antiAliasing = samples;
    }

    public static string UnityApplicationVersionFull() {
        return Application.version + " (" + Application.platform + ")";
    }

    /// <summary>
    /// Plays a clip once on the shared sound-effect source, at the menu sound level.
    /// </summary>
    public static void sfxplay(AudioClip clip, float volume = 1f) {
        if (!sfx)
            sfx = new GameObject("sfx").AddComponent<AudioSource>();
        sfx.PlayOneShot(clip, volume * GameSettings.getMenuSfxVolume());
    }
    #endregion

    #region Cardboard
    public static void CardboardInit(bool vr) {
        Debug.LogFormat("[ENGINE] Cardboard SDK init (VR {0})", vr);
        Cardboard.SDK.VRModeEnabled = vr;
    }

    public static void CardboardMarker(bool b) {
        Cardboard.SDK.EnableAlignmentMarker = b;
    }

    public static void CardboardVREnabled(bool b) {
        Cardboard.SDK.VRModeEnabled = b;
    }

    public static bool isCardboardVREnabled() {
        return Cardboard.SDK.VRModeEnabled;
    }

    public static void CardboardDistCorrection(bool b) {
        Cardboard.SDK.DistortionCorrection = b;
    }

    public static void CardboardFixDrift(bool b) {
        Cardboard.SDK.AutoDriftCorrection = b;
    }

    public static void CardboardEE(bool b) {
        Cardboard.SDK.ElectronicDisplayStabilization = b;
    }

    public static void CardboardHighres(bool b) {
        Cardboard.SDK.HighResolution = b;
    }

    public static void CardboardScaleAdj(float f) {
        Cardboard.SDK.StereoScreenScale = f;
    }

    public static void CardboardRecenter() {
        Cardboard.SDK.Recenter();
    }

    public static bool CardboardTriggered() {
        return Cardboard.SDK.Triggered;
    }
    #endregion
}
