/*
 * Sets the PlayerInputManager's prefab to the first entry in players and joins three players in
 * Start. Each SwitchNextSpawnCharacter call advances the index, so the next join uses the
 * following prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class CharacterSwitcher : MonoBehaviour
{
    [SerializeField]
    List<GameObject> players = new List<GameObject>();

    private int index = 0;

    PlayerInputManager manager;
   
    void Awake()
    {
        manager = GetComponent<PlayerInputManager>();
        index = 0;
        manager.playerPrefab = players[index];

    }

    void Start()
    {
        manager.JoinPlayer();
        
        manager.JoinPlayer();
       
        manager.JoinPlayer();
       
       
    }
    public void SwitchNextSpawnCharacter(PlayerInput input)
    {
       

        ++index;
        Debug.Log(index);

        manager.playerPrefab = players[index];
    }

}
