using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The whole game's music, living once on a persistent object that survives scene loads.
///
/// The first MusicPlayer to wake up owns the tracks; any later one hands over the
/// clips it carries and destroys itself, so the music carries on instead of starting
/// over. Two AudioSources sit on that one object: one plays, the other waits, and when
/// the wanted track differs the other one starts, fades in while the first fades out,
/// and the finished one is stopped.
/// </summary>
public class MusicPlayer : MonoBehaviour
{
    [Header("Mixing")]
    [Range(0f, 1f)] public float volume = 0.16f;
    [Tooltip("Seconds to cross from one track to the other.")]
    public float fadeTime = 1.2f;
    [Tooltip("Seconds spent easing the music in when the game starts.")]
    public float startFade = 2f;

    [Header("Tracks")]
    public AudioClip levelTrack;
    [Tooltip("Played instead while a boss is awake. Leave empty to keep the level track throughout.")]
    public AudioClip bossTrack;
    [Tooltip("Played once the princess is free, and kept until the level restarts.")]
    public AudioClip victoryTrack;

    public static MusicPlayer Instance { get; private set; }
    public bool Muted { get; private set; }

    const string MutedKey = "music_muted";

    AudioSource a, b, current;
    Boss boss;
    float bossSearchAt;
    bool onBossTrack;
    bool victorious;
    float level;

    void Awake()
    {
        // A duplicate arrives with each reloaded scene that has its own MusicPlayer. Passing its
        // clips on before destroying it lets that scene choose its tracks while the playing source
        // keeps running without a restart.
        if (Instance != null && Instance != this)
        {
            Instance.AdoptTracks(levelTrack, bossTrack, victoryTrack);
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
        // GetInt returns 0 when the key was never written, so a first run starts unmuted.
        Muted = PlayerPrefs.GetInt(MutedKey) == 1;

        a = MakeSource();
        b = MakeSource();
        // Both sources start at volume 0, so the first track is faded in by the level ramp in
        // Update rather than starting at full volume.
        current = a;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        if (Instance == this) Instance = null;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // A fresh scene can have its own boss, or none at all.
        victorious = false;
        boss = null;
    }

    /// <summary>
    /// Takes over whichever of the given tracks are actually assigned; null never
    /// overwrites a track already held.
    /// </summary>
    public void AdoptTracks(AudioClip levelTheme, AudioClip bossTheme, AudioClip victory)
    {
        if (levelTheme != null) levelTrack = levelTheme;
        if (bossTheme != null) bossTrack = bossTheme;
        if (victory != null) victoryTrack = victory;
    }

    /// <summary>Switches to the victory track, if one is assigned.</summary>
    public void PlayVictory()
    {
        if (victoryTrack == null || victorious) return;
        victorious = true;
    }

    AudioSource MakeSource()
    {
        AudioSource s = gameObject.AddComponent<AudioSource>();
        s.playOnAwake = false;
        s.loop = true;
        s.spatialBlend = 0f;
        s.volume = 0f;
        s.priority = 0;
        return s;
    }

    void Start()
    {
        if (levelTrack == null) return;
        current.clip = levelTrack;
        current.Play();
    }

    void Update()
    {
        if (levelTrack == null) return;

        // This ramps from 0 to 1 once, over startFade seconds of unscaled time. With the default 2
        // it reaches 0.5 after one second. The 0.01 floor avoids dividing by zero when startFade
        // is 0.
        level = Mathf.MoveTowards(level, 1f, Time.unscaledDeltaTime / Mathf.Max(0.01f, startFade));

        // The boss lookup scene-wide runs at most twice a second and only while a boss track
        // exists. After a scene load clears the boss, it is found again within half a second.
        if (bossTrack != null && Time.unscaledTime >= bossSearchAt)
        {
            bossSearchAt = Time.unscaledTime + 0.5f;
            if (boss == null) boss = Object.FindAnyObjectByType<Boss>();
        }

        AudioClip want = levelTrack;
        bool wantBoss = false;
        // Victory outranks the boss track, so a boss still awake at the win does not pull the
        // music back.
        if (victorious && victoryTrack != null) want = victoryTrack;
        else if (bossTrack != null && boss != null && boss.IsAwake && boss.CurrentState != Boss.State.Dead)
        {
            want = bossTrack;
            wantBoss = true;
        }

        if (current.clip != want) SwapTo(want, wantBoss);
        else onBossTrack = wantBoss;

        AudioSource other = current == a ? b : a;
        // The step is scaled by volume so a full fade from 0 to volume takes fadeTime seconds. At
        // the defaults and 60 fps that is about 0.0139 × 0.16 ≈ 0.0022 per frame. Unscaled time
        // keeps fades running while timeScale is 0.
        float step = Time.unscaledDeltaTime / Mathf.Max(0.01f, fadeTime);
        float target = Muted ? 0f : volume * level * GameSettings.Music;
        current.volume = Mathf.MoveTowards(current.volume, target, step * volume);
        other.volume = Mathf.MoveTowards(other.volume, 0f, step * volume);
        // The outgoing source is stopped only once it is inaudible. It keeps its clip, so a later
        // swap overwrites it.
        if (other.volume <= 0.001f && other.isPlaying) other.Stop();
    }

    public void SetMuted(bool muted)
    {
        Muted = muted;
        PlayerPrefs.SetInt(MutedKey, muted ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void ToggleMute() { SetMuted(!Muted); }

    void SwapTo(AudioClip clip, bool toBoss)
    {
        onBossTrack = toBoss;
        // The new source always starts from silence. A crossfade that is interrupted therefore
        // cuts the half-faded source back to the fading side.
        AudioSource next = current == a ? b : a;
        next.clip = clip;
        next.volume = 0f;
        next.Play();
        current = next;
    }
}
