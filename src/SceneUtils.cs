using System;
using System.Collections;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

using UnityEngine;

/// <summary>
/// Scene-wide timers and helpers run on the frame loop. One per scene: made on first use when the
/// scene has none, and gone with the scene (pending calls are dropped on a scene load).
/// </summary>
public class SceneUtils : MonoBehaviour {
    private static SceneUtils _this;
    private static HttpClient http;

    public static SceneUtils instance {
        get {
            if (!_this) {
                _this = FindObjectOfType<SceneUtils>();
                if (!_this)
                    _this = new GameObject("SceneUtils").AddComponent<SceneUtils>();
            }
            return _this;
        }
    }

    void Awake() {
        if (_this && _this != this)
            Debug.LogError(this + " should be a singleton!");
        _this = this;
    }

    /// <summary>
    /// Calls a after the given seconds of game time.
    /// </summary>
    public void runIn(float seconds, Action a) {
        StartCoroutine(_runIn(seconds, a));
    }

    private IEnumerator _runIn(float seconds, Action a) {
        yield return new WaitForSeconds(seconds);
        a();
    }

    public void nextFrame(Action a) {
        StartCoroutine(_nextFrame(a));
    }

    private IEnumerator _nextFrame(Action a) {
        yield return null;
        a();
    }

    /// <summary>
    /// Reads the text at url (http(s) or file://) in the background, then calls ok(url, text) or
    /// fail() from the frame loop.
    /// </summary>
    public void fetchTextFromUrl(string url, Action<string, string> ok, Action fail) {
        Task<string> t;
        try {
            Uri uri = new Uri(url);
            if (uri.IsFile) {
                t = File.ReadAllTextAsync(uri.LocalPath);
            } else {
                if (http == null)
                    http = new HttpClient();
                t = http.GetStringAsync(uri);
            }
        } catch (Exception e) {
            Debug.LogWarningFormat("[ENGINE] fetch {0} failed: {1}", url, e.Message);
            fail();
            return;
        }
        StartCoroutine(_fetch(url, t, ok, fail));
    }

    private IEnumerator _fetch(string url, Task<string> t, Action<string, string> ok, Action fail) {
        while (!t.IsCompleted)
            yield return null;
        if (t.Status == TaskStatus.RanToCompletion) {
            ok(url, t.Result);
        } else {
            Debug.LogWarningFormat("[ENGINE] fetch {0} failed: {1}", url, t.Exception != null ? t.Exception.GetBaseException().Message : "canceled");
            fail();
        }
    }

    /// <summary>
    /// Fast-forwards the level: runs the game clock 'speed' times faster until the level time
    /// reaches 'time' seconds (the music follows Time.timeScale).
    /// </summary>
    public void seekTime(float time, float speed) {
        Debug.LogFormat("[ENGINE] seek to {0}s at x{1}", time, speed);
        StartCoroutine(_seek(time, speed));
    }

    private IEnumerator _seek(float time, float speed) {
        while (Time.timeSinceLevelLoad < time) {
            Time.timeScale = speed;
            yield return null;
        }
        Time.timeScale = 1f;
    }
}
