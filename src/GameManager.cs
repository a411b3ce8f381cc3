/*
 * A scene singleton that activates the configured players, gives each the other active players as
 * targets, and ends the match when only one remains. Start runs Initialize and starts the battle
 * music. PlayerKilled removes the player from the active list, declares a winner at most once, and
 * raises OnPlayerKilled for every kill. Restart reloads the current scene.
 */
using System.Collections.Generic;
using AYellowpaper.SerializedCollections;
using PellaNix;
using PellaNix.Audio;
using PellaNix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager _Instance;

    [SerializeField] SerializedDictionary<string, Player> players = new SerializedDictionary<string, Player>();
    [SerializeField] SerializedDictionary<string, PlayerUI> playerUI = new SerializedDictionary<string, PlayerUI>();

    List<Player> activePlayers = new List<Player>();

    [Header("UI")]
    public TweenPanel winnerPanel;
    public Image winnerPortrait;
    public TMP_Text winnerLabel;
    public static string winnerText = "HA GANADO";

    bool gameOver;

    public static event System.Action<Player> OnPlayerKilled;

    public static event System.Action OnGameStarted;


    void Awake()
    {
        // A second instance destroys its whole GameObject, which leaves the first one as
        // _Instance.
        if (_Instance == null)
        {
            _Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        Initialize();
        SoundManager._Instance.PlayMusic("battle");
    }

    void Initialize()
    {
        // Every configured player starts active. UI is linked only for keys that are also in
        // playerUI, before the player's Initialize, and set up from the player after it.
        foreach (var player in players)
        {
            activePlayers.Add(player.Value);

            if (playerUI.ContainsKey(player.Key))
            {
                player.Value.SetUI(playerUI[player.Key]);
            }

            player.Value.Initialize();
            if (playerUI.ContainsKey(player.Key)) playerUI[player.Key].Setup(player.Value);
        }
            
        SetActivePlayersTargets();
    }

    void SetActivePlayersTargets()
    {
        foreach (var player in activePlayers)
        {
            player.SetTargets(GetTargets(player));
        }
    }

    /// <summary>
    /// Builds a new list of every active player except the given one; for active players A, B and
    /// C, GetTargets(B) returns A and C.
    /// </summary>
    public List<Player> GetTargets(Player player)
    {
        List<Player> _result = new List<Player>();
        foreach (var _p in activePlayers)
        {
            if (player != _p)
            {
                _result.Add(_p);
            }
        }
        return _result;
    }

    public void PlayerKilled(Player player)
    {
        if (activePlayers.Contains(player))
        {
           activePlayers.Remove(player);
        }

        // The gameOver flag keeps the winner screen from showing again if PlayerKilled is called
        // while one player remains. With three active players, the second kill leaves one, and
        // that player wins.
        if(!gameOver)
        {
            if (activePlayers.Count == 1)
            {
                gameOver = true;
                Winner(activePlayers[0]);
            }
        }        
        OnPlayerKilled?.Invoke(player);        
    }

    public void Winner(Player player)
    {
        // A name of "blue" produces the label "¡BLUE HA GANADO!".
        winnerLabel.text = "¡" + player.Name.ToUpper() + " " + winnerText + "!";
        winnerPortrait.sprite = player.Portraits.Hit;
        winnerPanel.Show();
    }

    public void Restart()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
}
