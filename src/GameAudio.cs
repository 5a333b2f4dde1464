using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every sound effect in the game, played from anywhere by name.
///
/// One persistent object carries two AudioSources: one flat for the knight's own sounds,
/// one placed in the world for sounds that come from somewhere. It is made on first use and
/// survives scene loads, so no scene has to wire anything. AudioSources run on real time,
/// so sounds still play while the game is paused or slowed.
///
/// The sound files are not in the project yet: each sound is a short silent clip named after
/// it, made the first time it is asked for, to be swapped for the real recording later.
/// </summary>
public static class GameAudio
{
    /// <summary>Length of each placeholder clip, in seconds.</summary>
    const float PlaceholderLength = 0.25f;
    const int SampleRate = 44100;

    static AudioSource flat;
    static AudioSource placed;
    static readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    public static void Block() => Play(nameof(Block));
    /// <summary>The general chime for something good: a flag, a level, a purchase.</summary>
    public static void Checkpoint() => Play(nameof(Checkpoint));
    public static void Coin() => Play(nameof(Coin));
    public static void Dash() => Play(nameof(Dash));
    /// <summary>A door or gate moving, either way.</summary>
    public static void DoorOpen() => Play(nameof(DoorOpen));
    public static void EnemyDeath(Vector3 at) => PlayAt(nameof(EnemyDeath), at);
    public static void Footstep() => Play(nameof(Footstep));
    public static void Jump() => Play(nameof(Jump));
    /// <summary>A thud or rumble: landing, a platform shaking, water rising.</summary>
    public static void Land() => Play(nameof(Land));
    public static void Pickup() => Play(nameof(Pickup));
    public static void PlayerDeath() => Play(nameof(PlayerDeath));
    public static void PlayerHurt() => Play(nameof(PlayerHurt));
    public static void Shatter() => Play(nameof(Shatter));
    public static void SpellCast() => Play(nameof(SpellCast));
    public static void SpellCast(Vector3 at) => PlayAt(nameof(SpellCast), at);
    public static void SpellHit() => Play(nameof(SpellHit));
    public static void SpellHit(Vector3 at) => PlayAt(nameof(SpellHit), at);
    public static void SwordHit() => Play(nameof(SwordHit));
    public static void SwordSwing() => Play(nameof(SwordSwing));
    public static void TimeSlow() => Play(nameof(TimeSlow));
    public static void TrapHit() => Play(nameof(TrapHit));

    static void Play(string sound)
    {
        Build();
        flat.PlayOneShot(Clip(sound));
    }

    /// <summary>The placed source is moved to the point, so the sound comes from there.</summary>
    static void PlayAt(string sound, Vector3 at)
    {
        Build();
        placed.transform.position = at;
        placed.PlayOneShot(Clip(sound));
    }

    static void Build()
    {
        // A scene load never destroys the host, so this only runs once.
        if (flat != null) return;

        var host = new GameObject("GameAudio");
        Object.DontDestroyOnLoad(host);
        flat = host.AddComponent<AudioSource>();
        flat.playOnAwake = false;
        flat.spatialBlend = 0f;

        var point = new GameObject("Placed");
        point.transform.SetParent(host.transform, false);
        placed = point.AddComponent<AudioSource>();
        placed.playOnAwake = false;
        // Fully 3D, so distance from the listener softens it.
        placed.spatialBlend = 1f;
    }

    static AudioClip Clip(string sound)
    {
        // A cached clip that has since been destroyed compares equal to null and is made again.
        if (clips.TryGetValue(sound, out var clip) && clip != null) return clip;
        // Created samples start at zero, so the clip is silence of the right length.
        clip = AudioClip.Create(sound, Mathf.RoundToInt(PlaceholderLength * SampleRate), 1, SampleRate, false);
        clips[sound] = clip;
        return clip;
    }
}
