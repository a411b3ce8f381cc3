/*
 * A projectile a player launches: it flies until it touches something or its lifetime runs out,
 * then plays a pop sound and destroys itself. Launch arms it and gives it the owner's color. Every
 * callback returns early before launch, so an unlaunched balloon neither ages, pops nor damages.
 * Hitting a different player hurts that player and credits the owner before popping.
 */
using PellaNix.Audio;
using PellaNix.Utilities;
using UnityEngine;

public class Balloon : MonoBehaviour
{
    public int Damage = 1;
    public float Speed = 5f;
    public float Lifetime = 10f;
    float timeAlive = 0f;

    Rigidbody rigidbody;
    Collider collider;
    MeshRenderer renderer;

    bool launched;
    Player owner;
    Vector3 currentDirection;
    float currentSpeed;

    const string playerTag = "Player";

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
        collider = GetComponent<Collider>();
        renderer = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Only the first call has effect. A speed of zero or less falls back to Speed, so 0 gives 5 by
    /// default.
    /// </summary>
    public void Launch(Player _owner, Vector3 _direction, float _speed = 0)
    {
        if (!launched)
        {
            currentDirection = _direction;
            currentSpeed = _speed > 0 ? _speed : Speed;
            owner = _owner;

            // Balloon shouldnt collide with the player that shot it
            Physics.IgnoreCollision(collider, owner.Collider, true);

            SetColor(owner.MainColor);

            launched = true;

            rigidbody.AddForce(currentDirection, ForceMode.VelocityChange);
        }
    }

    public void SetColor(Color color)
    {
        // Reading renderer.material gives this renderer its own material copy, so other balloons
        // keep their color.
        Material instMaterial = renderer.material;
        instMaterial.SetColor("_MainColor", color);
        renderer.material = instMaterial;
    }

    void LateUpdate()
    {
        if (launched)
        {
            timeAlive += Time.deltaTime;
            if (timeAlive >= Lifetime)
            {
                Pop();
            }
        }
    }

    void Pop()
    {
        if (!launched) return;
        SoundManager._Instance.PlaySFX("pop");
        Destroy(gameObject);
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!launched) return;

        if (collision.collider.CompareTag(playerTag))
        {
            OnHit(collision.collider.GetComponent<Player>());
        }
        else
        {
            Pop();
        }
    }

    void OnHit(Player hitPlayer)
    {
        if (!launched) return;

        // A tagged collider without a Player component, or the owner itself, leaves the balloon
        // flying.
        if (hitPlayer != null && hitPlayer != owner)
        {
            hitPlayer.Hurt(this);
            owner.HitPlayer(hitPlayer);
            Pop();
        }
    }
}
