/*
 * On the first press of G, sets the health component's MaxHealth to limitHealth, which is 100 by
 * default; later presses do nothing.
 */
using TMPro;
using UnityEngine;
using Torleno.ProjectileToolkit.Demo;


public class TurnOffGodMode : MonoBehaviour
{
    public  SimpleHealth healthComponent;
    public int limitHealth = 100;
    private bool hasTriggered;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.G))
        {
            if (hasTriggered) return;
            
            healthComponent.MaxHealth = limitHealth;
            hasTriggered = true;
        }
    }

}
