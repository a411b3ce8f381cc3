using System.Collections.Generic;
using System.IO;
using System.Linq;
using AYellowpaper.SerializedCollections;
using PellaNix.Audio;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public abstract class AudioBase
{
    protected SoundManager sm;
    protected MusicPlayer Music => sm.musicPlayer;
    protected AudioSource Main => sm.musicPlayer.mainSource;
    protected AudioSource Fade => sm.musicPlayer.fadeSource;

    protected AudioBase()
    {
        // Saved volumes outlive Engine.Reset (the volume test reads one back after a reset), so
        // they are deleted here to give every test default volumes.
        Engine.Reset();
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "audio-tests");
        foreach (string key in new[] { "Music", "SFX", "Voice" })
        {
            PlayerPrefs.DeleteKey(key + "Volume");
        }
        Start();
    }

    /// <summary>A SoundManager with its three players, as a scene holds it, after its first frame.</summary>
    protected void Start()
    {
        Engine.Build(() =>
        {
            var go = new GameObject("Sound");
            sm = go.AddComponent<SoundManager>();
            sm.musicPlayer = Make<MusicPlayer>(go, "Music");
            sm.sfxPlayer = Make<SFXPlayer>(go, "SFX");
            sm.voicePlayer = Make<SFXPlayer>(go, "Voice");
            sm.audioPlayers = new SerializedDictionary<string, AudioPlayer> { ["Music"] = sm.musicPlayer, ["SFX"] = sm.sfxPlayer, ["Voice"] = sm.voicePlayer };
            // Clip "a" has base volume 0.5, so at music volume 0.8 it plays at 0.4; "b" has base
            // 1.
            sm.musicList = new SerializedDictionary<string, AudioSourceRef> { ["a"] = Ref("a", 60f, 0.5f), ["b"] = Ref("b", 60f) };
            sm.sfxList = new SerializedDictionary<string, AudioSourceRef> { ["hit"] = Ref("hit", 0.5f, 0.5f) };
            // "v" has three 0.2 s clips spaced 0.1 s apart; "one" has a single clip and no spacing
            // set.
            sm.voiceList = new SerializedDictionary<string, VoiceSourceRef>
            {
                ["v"] = new VoiceSourceRef { clips = new[] { "v1", "v2", "v3" }.Select(n => new AudioClip(n, 0.2f)).ToList(), timeBetweenClips = 0.1f },
                ["one"] = new VoiceSourceRef { clips = new List<AudioClip> { new AudioClip("solo", 0.2f) } },
            };
        });
        Engine.Step();
    }

    static AudioSourceRef Ref(string name, float length, float baseVolume = 1f) => new AudioSourceRef { clip = new AudioClip(name, length), baseVolume = baseVolume };

    static T Make<T>(GameObject parent, string name) where T : AudioPlayer
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform);
        var p = go.AddComponent<T>();
        p.mainSource = go.AddComponent<AudioSource>();
        if (p is MusicPlayer m)
        {
            m.fadeSource = go.AddComponent<AudioSource>();
        }
        return p;
    }

    /// <summary>
    /// AudioSource.Played logs every sound started; Sounds lists their clip names in order and Last
    /// is the newest.
    /// </summary>
    protected static List<string> Sounds => AudioSource.Played.Select(s => s.Clip.name).ToList();
    protected static AudioSource.Sound Last => AudioSource.Played.Last();
}

public class AudioMusicTests : AudioBase
{
    [Fact]
    public void PlayMusic_FadesInOnIdleSourceAndCrossFadesTheOld()
    {
        sm.SetVolume("Music", 0.8f);
        sm.PlayMusic("a");
        Assert.Equal("a", sm.CurrentMusicClip);
        // Half way through the fade-in the volume is about 0.3, three quarters of the 0.4 target
        // (0.8 music volume × 0.5 base).
        Engine.Run(0.5f);
        Assert.InRange(Main.volume, 0.27f, 0.33f);
        Engine.Run(0.6f);
        Assert.Equal(0.4f, Main.volume, 3);

        sm.PlayMusic("b");
        // The new track goes on the fade source: half way, the old one is down to about 0.1 and
        // "b" is near 0.6 of its 0.8 target; after the fade the main source stops.
        Engine.Run(0.5f);
        Assert.True(Main.isPlaying);
        Assert.InRange(Main.volume, 0.07f, 0.13f);
        Assert.InRange(Fade.volume, 0.55f, 0.65f);
        Engine.Run(0.6f);
        Assert.Equal(("b", "b", 0.8f), (sm.CurrentMusicClip, Fade.clip.name, Fade.volume));
        Assert.True(Fade.isPlaying);
        Assert.False(Main.isPlaying);
        Assert.Equal(new[] { "a", "b" }, Sounds);
    }

    [Fact]
    public void AtTime_Instant_Stop_PauseResume()
    {
        sm.PlayMusicAtTime("b", 30f);
        Assert.Equal(30f, Main.time);
        Assert.Equal("b", sm.CurrentMusicClip);
        Engine.Run(1.1f);

        // The instant switch puts "a" on the fade source at once at 0.5 (base 0.5 × default music
        // volume 1) and stops the main source with no fade.
        sm.PlayMusicInstant("a");
        Assert.Equal(0.5f, Fade.volume);
        Assert.False(Main.isPlaying);

        sm.PauseMusic();
        float at = Fade.time;
        Engine.Run(0.5f);
        Assert.Equal(at, Fade.time);
        Assert.False(Music.IsPlaying());
        sm.ResumeMusic();
        Engine.Run(0.5f);
        Assert.True(Fade.time > at);

        sm.PlayMusic("a");
        // StopMusic clears the current name at once, but the track keeps sounding through its
        // fade-out, so IsPlaying is still true at 0.5 s and false after 1.1 s.
        sm.StopMusic();
        Assert.Equal("none", sm.CurrentMusicClip);
        Engine.Run(0.5f);
        Assert.True(Music.IsPlaying());
        Engine.Run(0.6f);
        Assert.False(Music.IsPlaying());
    }

    [Fact]
    public void ChangesDuringFades_KeepTheStartTimeAndTheNewTrack()
    {
        sm.PlayMusic("a");
        Engine.Run(1.1f);
        sm.StopMusic();
        Engine.Run(0.5f);
        // Starting while the stop is half faded out still honours the 33 s start time, on the fade
        // source.
        sm.PlayMusicAtTime("b", 33f);
        Assert.Equal(33f, Fade.time);
        Engine.Run(0.6f);
        Assert.Equal((true, false), (Fade.isPlaying, Main.isPlaying));

        // Two calls in one frame: only the later "b" ends up playing, on the fade source at volume
        // 1 (base 1 × music 1).
        sm.PlayMusic("a");
        sm.PlayMusic("b");
        Engine.Run(1.1f);
        Assert.Equal((true, false, 1f), (Fade.isPlaying, Main.isPlaying, Fade.volume));
    }

    [Fact]
    public void UnknownKeysDoNothing()
    {
        sm.PlayMusic("x");
        sm.PlayMusicAtTime("x", 1f);
        sm.PlayMusicInstant("x");
        sm.PlaySFX("x");
        sm.PlayVoice("x");
        // A player key that is unknown is ignored as well.
        sm.Play("x", "a");
        Assert.Empty(AudioSource.Played);
        Assert.Equal("none", sm.CurrentMusicClip);
    }
}

public class AudioSfxTests : AudioBase
{
    [Fact]
    public void PlaySFX_PlaysOnceOnTheSfxPlayer()
    {
        sm.SetVolume("SFX", 0.6f);
        // Volume traced: 0.6 SFX volume × 0.5 passed × 0.5 base of "hit" = 0.15; with random pitch
        // off for the call, 1.2 is used as given.
        sm.PlaySFX("hit", 0.5f, 1.2f, false);
        Assert.Equal(("SFX", "hit", 1.2f), (Last.Source, Last.Clip.name, Last.Pitch));
        Assert.Equal(0.6f * 0.5f * 0.5f, Last.Volume, 4);
        Assert.Single(AudioSource.Played);
    }

    [Fact]
    public void RandomPitch_UsesTheRangeAndNonRandomRestoresIt()
    {
        sm.sfxPlayer.applyRandomPitch = true;

        sm.PlaySFX("hit", minPitch: 1.3f, maxPitch: 1.4f);
        Assert.InRange(Last.Pitch, 1.3f, 1.4f);
        // A call without a range right after still draws from 1.3–1.4, so a given range stays on
        // the player.
        sm.PlaySFX("hit");
        Assert.InRange(Last.Pitch, 1.3f, 1.4f);
        // A non-random call plays at exactly the given pitch and puts the player's range back to
        // 0.5–1.5, which the next random call then uses.
        sm.PlaySFX("hit", 1f, 1.1f, false);
        Assert.Equal(1.1f, Last.Pitch);
        Assert.Equal((0.5f, 1.5f), (sm.sfxPlayer.minPitch, sm.sfxPlayer.maxPitch));
        sm.PlaySFX("hit", 1f, 1f, true);
        Assert.InRange(Last.Pitch, 0.5f, 1.5f);

        sm.sfxPlayer.applyRandomPitch = false;
        // With applyRandomPitch off, the range arguments are ignored and pitch stays 1.
        sm.PlaySFX("hit", minPitch: 1.3f, maxPitch: 1.4f);
        Assert.Equal(1f, Last.Pitch);
    }

    [Fact]
    public void ClipsInsideTimeBetweenClipsAreDroppedUnlessPriority()
    {
        sm.sfxPlayer.timeBetweenClips = 0.3f;
        // Spacing counts from the last clip played at time 0: the priority play passes, a call at
        // 0.2 s is inside 0.3 s and dropped, one at 0.35 s plays.
        sm.PlaySFX("hit");
        sm.PlaySFX("hit");
        Assert.Single(AudioSource.Played);
        sm.sfxPlayer.Play(sm.sfxList["hit"], priority: true);
        Assert.Equal(2, AudioSource.Played.Count);
        Engine.Run(0.2f);
        sm.PlaySFX("hit");
        Assert.Equal(2, AudioSource.Played.Count);
        Engine.Run(0.15f);
        sm.PlaySFX("hit");
        Assert.Equal(3, AudioSource.Played.Count);
    }

    [Fact]
    public void ZeroVolumePlaysNothing()
    {
        sm.SetVolume("SFX", 0f);
        sm.PlaySFX("hit");
        sm.SetVolume("Voice", 0f);
        sm.PlayVoice("v");
        Assert.Empty(AudioSource.Played);
    }

    [Fact]
    public void Play_GoesThroughTheKeyedPlayer()
    {
        // Play routes by player key; with a null music name the music player falls back to the SFX
        // name "hit".
        sm.Play("SFX", sfx: "hit");
        Assert.Equal("SFX", Last.Source);
        sm.Play("Music", "b", "hit");
        Assert.Equal(("Music", "b"), (Last.Source, Last.Clip.name));
        Assert.True(Music.IsPlaying());
        sm.Play("Music", null, "hit");
        Assert.Equal(("Music", "hit"), (Last.Source, Last.Clip.name));
    }
}

public class AudioVoiceTests : AudioBase
{
    [Fact]
    public void PlayVoice_NeverRepeatsAClipAndTakesTheEntrySpacing()
    {
        // Steps of 0.12 s stay above the entry's 0.1 s spacing, so every call plays; 30 picks show
        // all three clips and that no clip follows itself.
        for (int i = 0; i < 30; i++)
        {
            sm.PlayVoice("v");
            Engine.Run(0.12f);
        }
        Assert.Equal(30, AudioSource.Played.Count);
        Assert.All(AudioSource.Played, s => Assert.Equal("Voice", s.Source));
        Assert.Equal(3, Sounds.Distinct().Count());
        Assert.DoesNotContain(Sounds.Zip(Sounds.Skip(1)), p => p.First == p.Second);
        // Playing a voice entry copies its timeBetweenClips onto the voice player.
        Assert.Equal(0.1f, sm.voicePlayer.timeBetweenClips);

        // The second call in the same frame is inside the spacing and dropped, leaving 31.
        sm.PlayVoice("v");
        sm.PlayVoice("v");
        Assert.Equal(31, AudioSource.Played.Count);
        Engine.Run(0.12f);
        // An entry with one clip repeats it, as there is no other clip to switch to.
        sm.PlayVoice("one");
        Engine.Run(0.12f);
        sm.PlayVoice("one");
        Assert.Equal(new[] { "solo", "solo" }, Sounds.Skip(31));
    }
}

public class AudioVolumeTests : AudioBase
{
    [Fact]
    public void SetVolume_IsSavedAndRestoredAtTheNextStart()
    {
        // SetVolume writes the "MusicVolume" pref; after a reset and a fresh Start the music
        // player reads 0.3 back while SFX keeps the default 1.
        sm.SetVolume("Music", 0.3f);
        Assert.Equal(0.3f, PlayerPrefs.GetFloat("MusicVolume"));
        Engine.Reset();
        Start();
        Assert.Equal((0.3f, 1f), (Music.volume, sm.sfxPlayer.volume));
        Assert.Equal(0.3f, sm.GetVolume("Music"));
        // An unknown key returns the default passed in.
        Assert.Equal(0.7f, sm.GetVolume("x", 0.7f));
    }

    [Fact]
    public void MuteAndToggleMute_ActOnBothMusicSources()
    {
        // Mute and ToggleMute set both music sources together.
        Music.Mute(true);
        Assert.True(Main.mute && Fade.mute);
        Music.ToggleMute();
        Assert.False(Main.mute || Fade.mute);
        Assert.False(Music.IsPlaying());
        sm.PlayMusic("a");
        Assert.True(Music.IsPlaying());
    }
}

public class AudioForwardTests : AudioBase
{
    [Fact]
    public void AudioInterface_ForwardsOrDoesNothingWithoutManager()
    {
        // No manager reference is set on the interface, so it finds the manager itself.
        var ai = new GameObject("ai").AddComponent<AudioInterface>();
        ai.PlayMusic("a");
        ai.PlaySFX("hit");
        Assert.Equal(("a", "hit"), (sm.CurrentMusicClip, Sounds.Last()));
        ai.StopMusic();
        Assert.Equal("none", sm.CurrentMusicClip);

        // Object.Destroy takes effect at the end of the frame, so a Step is needed before the
        // calls find no manager.
        Object.Destroy(sm.gameObject);
        Engine.Step();
        int before = AudioSource.Played.Count;
        ai.PlayMusic("a");
        ai.PlaySFX("hit");
        ai.StopMusic();
        Assert.Equal(before, AudioSource.Played.Count);
    }

    [Fact]
    public void PlayAudio_PlaysOnClickWithRandomPitchAndWithoutButton()
    {
        // Sets a 1.3–1.4 range on the SFX player so the click's pitch can be checked against it.
        sm.sfxPlayer.applyRandomPitch = true;
        sm.PlaySFX("hit", minPitch: 1.3f, maxPitch: 1.4f);
        Engine.Run(0.1f);
        var button = new GameObject("btn").AddComponent<Button>();
        var pa = button.gameObject.AddComponent<PlayAudio>();
        pa.clipName = "hit";
        var bare = new GameObject("bare").AddComponent<PlayAudio>();
        bare.clipName = "hit";
        Engine.Step();

        button.OnPointerClick();
        Assert.Equal(2, AudioSource.Played.Count);
        Assert.InRange(Last.Pitch, 1.3f, 1.4f);
        bare.Play();
        Assert.Equal(3, AudioSource.Played.Count);
        // Disabling and enabling the button, then one click, adds exactly one sound (4, not 5), so
        // re-enabling does not hook the click twice.
        button.gameObject.SetActive(false);
        button.gameObject.SetActive(true);
        Engine.Run(0.1f);
        button.OnPointerClick();
        Assert.Equal(4, AudioSource.Played.Count);
    }
}
