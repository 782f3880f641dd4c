/*
 * Controls one background music AudioSource through static methods: play, pause, load by name or
 * from a file, volume jumps and eased slides, and seeking. Update eases volume toward a target and
 * runs a one-time callback when the slide ends. With synch on, it also keeps the clip's position
 * in step with time since level load by nudging pitch. A global flag, playbgmusic, gates normal
 * playback and can be set before the source exists. The first Start then applies it.
 */
using UnityEngine;
using System.Collections;
using System;

public class MusicControl : MonoBehaviour {

	static bool trace = false;

	static readonly float MAX_DELTA = 0.25f;

    static bool playbgmusic = true;
    public bool synch;
    float delta;

    static MusicControl _this = null;

    static AudioSource ac;
    /// <summary>
    /// Volume slide state shared by slidevolume and Update: the target, the SmoothDamp velocity and
    /// the smoothing time.
    /// </summary>
    static float _target_vol, _target_vol_speed, _target_vol_time;
    /// <summary>
    /// Pitch target used for sync, with its SmoothDamp velocity and a fixed 0.2 s smoothing time.
    /// </summary>
    static float _target_pitch = 1f, _target_pitch_spd, _target_pitch_time = 0.2f;
    static Action slide_callback;

    void Awake(){
		ac = GetComponent<AudioSource>();
		_target_vol = ac.volume;
        if(_this){
            Debug.LogError(this+" should be a singleton!");
        }
        _this = this;
        // Syncing compares clip position to level time, which a looping clip would break once it
        // wraps.
        if(ac.loop && synch){
            Debug.LogError("Cannot synch looped clip");
            synch = false;
        }
	}

    void Start(){
        if(playbgmusic)
            play(false);
        else pause();
    }

    void Update(){

        // Eases until the volume is within a hundredth of the target, as judged by
        // UTILS.approx_hundredth. After that, the branch below fires the callback.
        if( !UTILS.approx_hundredth(ac.volume, _target_vol) ){
            ac.volume = Mathf.SmoothDamp(ac.volume, _target_vol, ref _target_vol_speed, _target_vol_time);
        } else {
            if( trace )
                Debug.Log("music: volume slide completed");
            if(slide_callback!=null){
                if(trace)
                    Debug.Log("music:slide_callback();");
                // The callback is handed to SceneUtils and cleared, so it runs once for each
                // slide.
                SceneUtils.instance.runIn(0f, slide_callback);
                slide_callback = null;
            }
        }

        //test the clip to song time to decide to speed/slow down or let it go
        //not suitable for looped clips, not for short clips
        if( synch && ac.clip && ac.isPlaying ){
            float st = Time.timeSinceLevelLoad;
            // A positive delta means the music is ahead. For example, a clip at 10.4 s with 10.0 s
            // of level time gives 0.4, above 0.25, so pitch eases to 0.8.
            delta = _pos() - st;

            // Drift over a second is fixed by a hard seek instead of a pitch change.
            if( Mathf.Abs(delta) > 1f ){
                seekTo(st);
                _target_pitch = 1f;
                ac.pitch = 1f;
            } else if(delta > MAX_DELTA){
                if( Time.timeScale != 1f ){
                    ac.pitch = Time.timeScale;
                } else {
                    if( _target_pitch == 1f )
                        Debug.LogFormat("Music synch <<< {0:F2} {1:F2} {2:F4}", st, delta, ac.pitch);
                    _target_pitch = 0.8f;
                }
            } else if(delta < -MAX_DELTA){
                if( Time.timeScale != 1f ){
                    ac.pitch = Time.timeScale;
                } else {
                    if( _target_pitch == 1f )
                        Debug.LogFormat("Music synch >>> {0:F2} {1:F2} {2:F4}", st, delta, ac.pitch);
                    _target_pitch = 1.2f;
                }
            } else if( Mathf.Abs(delta) < MAX_DELTA/10f ){
                if( trace && _target_pitch!=1f )
                    Debug.LogFormat("Music synched   {0:F2} {1:F2} {2:F4}", st, delta, ac.pitch);
                _target_pitch = 1f;
                ac.pitch = 1f;
            }

            ac.pitch = Mathf.SmoothDamp(ac.pitch, _target_pitch, ref _target_pitch_spd, _target_pitch_time);
        }

    }

    public static void enableBGMusic(bool b){
        if(trace)
            Debug.LogFormat("music:enableBGMusic({0})", b);

        playbgmusic = b;
        // When called early, only the flag is stored, and Start applies it.
        if( ac == null )//called early sometimes
            return;

        if(playbgmusic && !ac.isPlaying){
            play(false);
        } else if(!playbgmusic && ac.isPlaying){
            pause();
        }
    }

    public static void play(bool force = false){
        if( trace )
            Debug.Log("music:play()");
        // force plays even when background music is disabled.
        if(!playbgmusic && !force){
            if( trace )
                Debug.LogFormat("clip not started (bg music is disabled)");
            return;
        }
        ac.Play();
    }

    public static void play(string clip, bool force = false, bool? loop = null){
        if( trace )
            Debug.LogFormat("loading clip {0}", clip);
    	// If no clip comes back by name, the name is treated as a file path and loaded
    	// asynchronously.
    	ac.clip = APIGateway.UnityLoadAudioClip(clip);
        if(loop.HasValue) ac.loop = loop.Value; // else the source's own loop setting stands
        if(ac.clip == null){
            if( trace )
                Debug.LogFormat("No asset found, using www for {0}", clip);
            _this.StartCoroutine( _this.loadfile(clip) );
        } else {
            play(force);
        }
    }

    IEnumerator loadfile(string path){
        WWW www = new WWW("file://"+path);
        AudioClip clip = www.GetAudioClip(false);
        while(!clip.loadState.Equals(AudioDataLoadState.Loaded)){
            // A missing or undecodable file never loads: no clip is set.
            if(clip.loadState == AudioDataLoadState.Failed)
                yield break;
            yield return www;
        }
        ac.clip = clip;
        ac.clip.name = path;
        // Plays without force, so a clip loaded while music is disabled stays silent.
        play();
    }

    public static void pause(){
        if( trace )
            Debug.Log("music:pause()");
		ac.Pause();
	}

    public static void volume(float f){
        if( trace )
            Debug.LogFormat("music:volume({0})",f);
        ac.volume = f;
        _target_vol = f;
    }

    public static void slidevolume(float target, float time){
        slidevolume(target, time, null);
    }

    public static void slidevolume(float target, float time, Action callback){
        if( trace )
            Debug.LogFormat("music:slidevolume({0}, {1}, {2})", target, time, callback);
        if( slide_callback!=null ){
            Debug.LogWarning("Overlapping events. Previous callback will be lost.");
        }
        _target_vol = target;
        _target_vol_time = time;
        // Resetting the velocity starts each slide from rest, whatever the previous slide was
        // doing.
        _target_vol_speed = 0;
        slide_callback = callback;
    }

    public static bool isPlaying(){
        return ac.isPlaying;
    }

    public static void seekToMS(long ms){
        // Computed in long before the cast: 1500 ms at 44100 Hz gives 66150 samples.
        int p = (int)(ms * ac.clip.frequency / 1000);
        if(trace)
            Debug.LogFormat("Music jumped    {0:F2} {1:F2}", Time.timeSinceLevelLoad, _pos() - Time.timeSinceLevelLoad);
        ac.timeSamples = p;
    }

    public static void seekTo(float s){
        // For example, 2.5 s at 44100 Hz gives sample 110250.
        int p = (int)( s * ac.clip.frequency );
        if(trace)
            Debug.LogFormat("Music jumped    {0:F2} {1:F2}", Time.timeSinceLevelLoad, _pos() - Time.timeSinceLevelLoad);
        ac.timeSamples = p;
    }

    public static void dump(){
        Debug.Log("Freq:"+ac.clip.frequency);
        Debug.Log("pos:"+ac.timeSamples);
    }

    static float _pos(){
        // Playback position in seconds: sample index over sample rate.
        return (float)ac.timeSamples/ac.clip.frequency;
    }

}
