using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music on one AudioSource, sounds on their own sources under the limits of AudioDataBase.
/// Tracks load from Resources/BGM, sounds from Resources/SE.
/// </summary>
public class AudioManager : MonoBehaviour {

    static AudioManager instance;

    /// <summary>
    /// The scene's AudioManager, or one made on first use. It is kept across scene loads, and the
    /// first use loads the sound table.
    /// </summary>
    public static AudioManager Instance {
        get {
            if (instance == null) {
                instance = FindObjectOfType<AudioManager>();
                if (instance == null) {
                    instance = new GameObject("AudioManager").AddComponent<AudioManager>();
                }
                DontDestroyOnLoad(instance.gameObject);
            }
            if (!AudioDataBase.IsInit()) {
                AudioDataBase.Init(Resources.Load<TextAsset>("CSV/SE"));
            }
            return instance;
        }
    }

    string bgmName;

    /// <summary>The track playing now, or null.</summary>
    public string PlayingBGM() {
        return bgmSource != null && bgmSource.isPlaying ? bgmName : null;
    }

    AudioSource bgmSource;
    Coroutine fade;
    readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    // Per sound name, its sources in the order they were started, oldest first.
    readonly Dictionary<string, List<AudioSource>> seSources = new Dictionary<string, List<AudioSource>>();

    AudioSource Bgm => bgmSource != null ? bgmSource : (bgmSource = gameObject.AddComponent<AudioSource>());

    void Awake() {
        // A second one, such as the scene's own after a reload, gives way to the kept one.
        if (instance != null && instance != this) {
            Destroy(this);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>Plays the track from the start, looping.</summary>
    public void OnPlayBGM(string name, float volume = 1.0f) {
        PlayBGM(name, volume, true);
    }

    /// <summary>Plays the track from the start, once.</summary>
    public void OnOneShotPlayBGM(string name, float volume = 1.0f) {
        PlayBGM(name, volume, false);
    }

    public void OnPauseBGM() {
        Bgm.Pause();
    }

    /// <summary>
    /// Brings the music's volume to 0 over the seconds, then stops it, or pauses it when isPause.
    /// </summary>
    public void OnFadeOutBGM(float seconds, bool isPause) {
        StopFade();
        fade = StartCoroutine(FadeOut(seconds, isPause));
    }

    /// <summary>
    /// Plays the sound on a source of its own. At its limit, OverrideOld replaces the playing one
    /// its replace order names; Ignore drops the new one.
    /// </summary>
    public void OnPlaySE(string name) {
        var clip = Clip("SE/" + name);
        if (clip == null) {
            return;
        }
        if (!seSources.TryGetValue(name, out var list)) {
            seSources[name] = list = new List<AudioSource>();
        }
        // A finished source of this name is reused first.
        var source = list.Find(s => !s.isPlaying);
        if (source == null) {
            if (list.Count < AudioDataBase.GetLimit(name)) {
                source = gameObject.AddComponent<AudioSource>();
            } else if (list.Count == 0 || AudioDataBase.GetLimitStyle(name) != SoundReplaceMode.OverrideOld) {
                return;
            } else {
                source = AudioDataBase.GetReplaceOrder(name) == SoundReplaceOrder.New ? list[list.Count - 1] : list[0];
                source.Stop();
            }
        }
        list.Remove(source);
        list.Add(source);
        source.clip = clip;
        source.priority = AudioDataBase.GetPriority(name);
        source.Play();
    }

    void PlayBGM(string name, float volume, bool loop) {
        var clip = Clip("BGM/" + name);
        if (clip == null) {
            return;
        }
        StopFade();
        bgmName = name;
        Bgm.clip = clip;
        Bgm.volume = volume;
        Bgm.loop = loop;
        Bgm.Play();
    }

    void StopFade() {
        if (fade != null) {
            StopCoroutine(fade);
            fade = null;
        }
    }

    IEnumerator FadeOut(float seconds, bool isPause) {
        while (Bgm.volume > 0) {
            Bgm.volume = Mathf.Max(0, Bgm.volume - (seconds > 0 ? Time.unscaledDeltaTime / seconds : 1));
            yield return null;
        }
        if (isPause) {
            Bgm.Pause();
        } else {
            Bgm.Stop();
        }
        fade = null;
    }

    AudioClip Clip(string path) {
        if (!clips.TryGetValue(path, out var clip)) {
            clips[path] = clip = Resources.Load<AudioClip>(path);
        }
        if (clip == null) {
            Debug.LogWarning("AudioManager: no clip Resources/" + path);
        }
        return clip;
    }
}
