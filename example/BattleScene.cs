// Builds the battle scene in code, as the game's Battle scene holds it; used by the example and the tests.
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using PellaNix;
using PellaNix.Animation;
using PellaNix.Audio;
using PellaNix.UI;
using PellaNix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class BattleScene
{
    /// <summary>
    /// Program registers Build under this path and then loads the scene by the name Battle.
    /// </summary>
    public const string Path = "Assets/Scenes/Battle.unity";
    /// <summary>
    /// Names, colors and spots are read together by index, so player i gets the i-th entry of each.
    /// Build therefore takes a count from 0 to 3, and a count of 4 throws IndexOutOfRangeException
    /// at Names[3].
    /// </summary>
    public static readonly string[] Names = { "blue", "red", "green" };
    static readonly Color[] colors = { Color.blue, Color.red, Color.green };
    /// <summary>
    /// Blue starts at x = -4, red at x = 4 and green behind at z = -4, all at y = 1.
    /// </summary>
    static readonly Vector3[] spots = { new Vector3(-4f, 1f, 0f), new Vector3(4f, 1f, 0f), new Vector3(0f, 1f, -4f) };

    /// <summary>What the tests and the example read after a build.</summary>
    public class Handles
    {
        /// <summary>
        /// Players and UIs are filled in the same loop, so UIs[i] belongs to Players[i].
        /// </summary>
        public List<Player> Players = new List<Player>();
        public List<PlayerUI> UIs = new List<PlayerUI>();
        public GameManager Game;
        public SoundManager Sound;
        public Fountain Fountain;
        public Balloon BalloonPrefab;
    }

    /// <summary>The handles of the last build (the example reads them after loading the scene).</summary>
    public static Handles Current { get; private set; }

    /// <summary>Creates the scene's objects; call it inside Engine.Build or as a registered scene.</summary>
    public static Handles Build(int count = 2)
    {
        // Current is set before anything is built, and each later Build replaces it.
        var h = Current = new Handles();
        var ground = new GameObject("Ground");
        ground.transform.position = new Vector3(0f, -0.5f, 0f);
        // With a collider of unit size, the ground spans 40 by 40 and its top face lies at y = 0:
        // the centre at -0.5 plus half of a height of 1.
        ground.transform.localScale = new Vector3(40f, 1f, 40f);
        ground.AddComponent<BoxCollider>();

        var fountain = new GameObject("Fountain");
        fountain.transform.position = new Vector3(0f, 1f, 5f);
        fountain.transform.localScale = new Vector3(2f, 2f, 2f);
        fountain.AddComponent<BoxCollider>().isTrigger = true;
        h.Fountain = fountain.AddComponent<Fountain>();

        // One material is shared by the thrown prefab and by every held or filling balloon of
        // every player.
        var material = new Material { name = "Balloon" };
        material.SetColor("_MainColor", Color.white);
        var prefab = Engine.Prefab("Balloon");
        prefab.transform.localScale = Vector3.one * 0.5f;
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<SphereCollider>();
        prefab.AddComponent<MeshRenderer>().sharedMaterial = material;
        // BalloonPrefab holds the prefab's Balloon component, and MakePlayer hands it to each
        // player.
        h.BalloonPrefab = prefab.AddComponent<Balloon>();

        // Both dictionaries are keyed by player name, which is unique because Names holds distinct
        // entries.
        var players = new SerializedDictionary<string, Player>();
        var uis = new SerializedDictionary<string, PlayerUI>();
        for (int i = 0; i < count; i++)
        {
            // With the default count of 2 the players are blue then red, the order Program relies
            // on when it takes Players[1] as red.
            Player p = MakePlayer(Names[i], colors[i], spots[i], h.BalloonPrefab, material);
            PlayerUI ui = MakeUI(Names[i]);
            players[p.Name] = p;
            uis[p.Name] = ui;
            h.Players.Add(p);
            h.UIs.Add(ui);
        }

        h.Game = new GameObject("GameManager").AddComponent<GameManager>();
        // The GameManager receives the same name-keyed dictionaries, so a player and its UI are
        // found under one key.
        Engine.Set(h.Game, "players", players);
        Engine.Set(h.Game, "playerUI", uis);
        var panel = new GameObject("WinnerPanel");
        h.Game.winnerPanel = panel.AddComponent<TweenPanel>();
        panel.GetComponent<CanvasGroup>().alpha = 0f;
        h.Game.winnerPortrait = Child(panel, "Portrait").AddComponent<Image>();
        h.Game.winnerLabel = Child(panel, "Label").AddComponent<TextMeshProUGUI>();

        // Sound is made after the loop because each player's name adds its own effect clips.
        h.Sound = MakeSound(h.Players);
        new GameObject("UtilityManager").AddComponent<UtilityManager>();
        return h;
    }

    static GameObject Child(GameObject parent, string name, Vector3 local = default)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = local;
        return go;
    }

    static Sprite Art(string name) => new Sprite { name = name };

    static Player MakePlayer(string name, Color color, Vector3 at, Balloon prefab, Material material)
    {
        var go = new GameObject(name) { tag = "Player" };
        go.transform.position = at;
        var p = go.AddComponent<Player>();
        p.Name = name;
        p.MainColor = color;
        // The secondary colour is halfway from the main colour to white: red (1, 0, 0) gives (1,
        // 0.5, 0.5).
        p.SecondaryColor = Color.Lerp(color, Color.white, 0.5f);
        p.Portraits = new Player.PlayerPortraits { Idle = Art(name + "Idle"), Hit = Art(name + "Hit"), Hurt = Art(name + "Hurt") };

        // Program reads the Throw trigger count from this object's Animator and sends ExecuteThrow
        // to this object.
        var model = Child(go, "Model");
        model.AddComponent<Animator>();
        model.AddComponent<PlayerAnimation>();
        p.Model = model.transform;
        var indicator = Child(go, "Indicator", new Vector3(0f, 1.5f, 0f));
        indicator.AddComponent<SpriteRenderer>();
        var hold = Child(go, "Hold", new Vector3(0.6f, 0.2f, 0f));
        var fill = Child(go, "Fill", new Vector3(-0.6f, 0f, 0f));
        // Each anchor gets a visible half-size balloon with the shared material but, unlike the
        // prefab, no Rigidbody or collider.
        foreach (var anchor in new[] { hold, fill })
        {
            var b = Child(anchor, "Balloon");
            b.transform.localScale = Vector3.one * 0.5f;
            b.AddComponent<MeshRenderer>().sharedMaterial = material;
            b.AddComponent<Balloon>();
        }

        // The balloon prefab, the throw, hold and fill points and the indicator are given to the
        // player by field name through Engine.Set.
        Engine.Set(p, "BalloonPrefab", prefab);
        Engine.Set(p, "ThrowPosition", Child(go, "Throw", new Vector3(0.5f, 0.5f, 0f)).transform);
        Engine.Set(p, "HoldPosition", hold.transform);
        Engine.Set(p, "FillPosition", fill.transform);
        Engine.Set(p, "Indicator", indicator.transform);
        return p;
    }

    static PlayerUI MakeUI(string name)
    {
        var go = new GameObject(name + "UI");
        var ui = go.AddComponent<PlayerUI>();
        Engine.Set(ui, "PortraitBackground", Child(go, "Background").AddComponent<Image>());
        Engine.Set(ui, "PortraitCharacter", Child(go, "Portrait").AddComponent<Image>());
        // Each bar name serves both as the child's name and as the field it is set into; the bar's
        // Fill image sits one level deeper.
        foreach (string bar in new[] { "HealthBar", "StaminaBar" })
        {
            var fill = Child(go, bar).AddComponent<FillBar>();
            fill.Fill = Child(fill.gameObject, "Fill").AddComponent<Image>();
            Engine.Set(ui, bar, fill);
        }
        var balloons = new Image[6];
        for (int i = 0; i < balloons.Length; i++)
        {
            balloons[i] = Child(go, "Balloon" + i).AddComponent<Image>();
        }
        Engine.Set(ui, "Balloons", balloons);
        return ui;
    }

    static AudioSourceRef Clip(string name, float length) => new AudioSourceRef { clip = new AudioClip(name, length) };

    /// <summary>
    /// Puts an audio player of type T with its own AudioSource on a new child; a MusicPlayer gets a
    /// second source, fadeSource, on the same object.
    /// </summary>
    static T MakePlayer<T>(GameObject parent, string name, bool fade = false) where T : AudioPlayer
    {
        var go = Child(parent, name);
        var player = go.AddComponent<T>();
        player.mainSource = go.AddComponent<AudioSource>();
        if (player is MusicPlayer music)
        {
            music.fadeSource = go.AddComponent<AudioSource>();
        }
        return player;
    }

    static SoundManager MakeSound(List<Player> players)
    {
        var go = new GameObject("SoundManager");
        var sm = go.AddComponent<SoundManager>();
        sm.musicPlayer = MakePlayer<MusicPlayer>(go, "Music");
        sm.sfxPlayer = MakePlayer<SFXPlayer>(go, "SFX");
        sm.voicePlayer = MakePlayer<SFXPlayer>(go, "Voice");
        sm.audioPlayers = new SerializedDictionary<string, AudioPlayer> { ["Music"] = sm.musicPlayer, ["SFX"] = sm.sfxPlayer, ["Voice"] = sm.voicePlayer };
        sm.musicList = new SerializedDictionary<string, AudioSourceRef> { ["battle"] = Clip("battle", 90f) };
        // voiceList stays empty, and each player's own clips go into sfxList below.
        sm.voiceList = new SerializedDictionary<string, VoiceSourceRef>();
        sm.sfxList = new SerializedDictionary<string, AudioSourceRef>();
        // Eight shared effects plus three per player, so two players give 14 keys, such as
        // blueSov, blueHa and blueRoll.
        var names = new List<string> { "throw", "pop", "filling", "filled", "step1", "step2", "step3", "step4" };
        foreach (Player p in players)
        {
            names.AddRange(new[] { p.Name + "Sov", p.Name + "Ha", p.Name + "Roll" });
        }
        foreach (string n in names)
        {
            sm.sfxList[n] = Clip(n, 0.5f);
        }
        return sm;
    }
}
