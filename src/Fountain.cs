/*
 * Tells a Player when it enters or leaves this trigger: entering passes this fountain to
 * SetAtFountain, and leaving passes null. Colliders without the tag or without a Player component
 * are ignored.
 */
using UnityEngine;

public class Fountain : MonoBehaviour
{
    public string PlayerTag = "Player";
    public float FillTime = 1f;

    private void OnTriggerEnter(Collider other) 
    {
        if(other.CompareTag(PlayerTag))
        {
            Player _player = other.GetComponent<Player>();
            if (_player != null)
            {
                _player.SetAtFountain(this);
            }
        }
    }

    private void OnTriggerExit(Collider other) 
    {
        if(other.CompareTag(PlayerTag))
        {
            Player _player = other.GetComponent<Player>();
            if (_player != null)
            {
                _player.SetAtFountain(null);
            }
        }
    }
}
