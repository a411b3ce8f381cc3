/*
 * Drives one player character in a balloon-throwing arena: movement through a CharacterController,
 * a run and a roll that spend stamina, aimed throws at a chosen target, and refilling balloons
 * while standing at a fountain. Update advances stamina recovery, roll deceleration, the throw
 * cooldown, indicator aiming and fill progress each frame, but only while Health is above zero.
 * Outside code drives it through Move, Run, Roll, Action and ToggleTarget. A throw happens in two
 * calls: Attack starts the animation and stores the launch velocity, and a later ExecuteThrow call
 * spawns and spends the balloon. IsRolling, IsThrowing and IsFillingBalloon gate which of these
 * actions may start.
 */
using PellaNix;
using PellaNix.Utilities;
using System.Collections.Generic;
using UnityEngine;
using Torleno.ProjectileToolkit;
using DG.Tweening;
using System;
using PellaNix.Audio;

[RequireComponent(typeof(CharacterController))]
public class Player : MonoBehaviour
{
    private CharacterController characterController;
    public Transform Model;
    private Animator animator;

    public PlayerPortraits Portraits;
    [Header("Status")]
    public string Name = "Player";
    /// <summary>
    /// Only this class writes Health; Initialize resets it to BaseHealth.
    /// </summary>
    public int Health { get; private set; } = 5;
    public int BaseHealth = 5;
    public Color MainColor = Color.white;
    public Color SecondaryColor = Color.gray;

    public enum PlayerState
    {
        Waiting, Active, Rolling, Hitstun, Cooldown, Dead
    }

    public PlayerState State = PlayerState.Waiting;

    public bool IsRunning = false;
    [Header("Movement")]
    public float MoveSpeed = 5f;
    public float RunSpeed = 7.5f;
    /// <summary>
    /// Rewritten on every Move call with the length of the horizontal movement vector, before
    /// gravity and deltaTime are applied.
    /// </summary>
    public float speed = 0f;
    public float Gravity = 10f;
    private Vector3 direction = Vector3.zero;
    /// <summary>
    /// Always +1 or -1, because Mathf.Sign returns 1 for zero, so a target at the same x counts as
    /// facing right.
    /// </summary>
    private float facingDirectionX = 1f;

    [Header("Roll")]
    public float RollSpeed = 10f;
    public float RollStaminaUse = 1f;
    public float RollingMoveFatigue = 3f;
    public bool IsRolling = false;
    private float rollingSpeed = 0f;
    public float RollBaseSlowdown = 5f;
    public float RollSlowdownRate = 2f;
    public float RollMinSpeedCutoff = 1.5f;
    /// <summary>
    /// Grows by deltaTime on each frame of a roll, so the deceleration in UpdateRolling keeps
    /// increasing.
    /// </summary>
    private float rollSlowdown = 0f;

    [Header("Stamina")]
    public int BaseStamina = 5;
    /// <summary>
    /// Kept as a float so deltaTime-based drain and recovery accumulate, and clamped to the integer
    /// BaseStamina.
    /// </summary>
    public float Stamina { get; private set; } = 5;
    public float RunStaminaRate = 2f;
    public float StaminaCooldownBase = 1f;
    public float StaminaCooldownDepleted = 3f;
    public float StaminaRecoverRate = 1f;
    public float StaminaDepletedRecoverRate = 10f;
    public float StaminaDepletedFatigue = 2f;
    private float staminaCooldown = 0f;
    private bool staminaDepleted = false;

    [SerializeField]
    private Balloon BalloonPrefab;
    [SerializeField]
    private Transform ThrowPosition;
    [SerializeField]
    private Transform HoldPosition;
    [Header("Combat")]
    public int Balloons = 6;
    public int MaxBalloons = 6;
    private Balloon holdBalloon;
    /// <summary>
    /// Initialize overwrites these defaults with the scene offsets, and Move multiplies them by the
    /// facing sign to mirror the anchors.
    /// </summary>
    private float throwPositionX = 0.5f;
    private float holdPositionX = 0.6f;
    public float ThrowTime = 1f;
    public float ShotFrequency = 0.5f;
    /// <summary>
    /// Seconds left before the next Attack may start. Attack sets it to ShotFrequency and
    /// RecoverCombat counts it down.
    /// </summary>
    private float throwTimeout = 0f;
    private Vector3 throwForce;
    public bool IsThrowing;

    public List<Player> targets = new List<Player>();
    [SerializeField]
    private Transform Indicator;
    private SpriteRenderer indicatorImage;
    private int currentTargetIndex = 0;

    [Header("Reloading")]
    [SerializeField]
    private Fountain Fountain;
    public bool IsFillingBalloon = false;
    private float filledTime;
    [SerializeField]
    private Transform FillPosition;
    private float fillPositionX;
    private Balloon fillBalloon;

    public PlayerUI UI { get; private set; }
    public Collider Collider { get; private set; }

    public bool IsAlive => Health > 0; 
    public bool IsMoving => direction.magnitude > 0;

    /// <summary>
    /// Precondition: targets must be non-empty, because indexing an empty List throws; every shown
    /// caller checks Count first.
    /// </summary>
    public Player CurrentTarget => targets[currentTargetIndex];
    /// <summary>
    /// True while SetAtFountain holds a fountain reference. Action uses it to choose filling over
    /// attacking.
    /// </summary>
    public bool IsAtFountain => Fountain != null;

    Tween fillTween = null;

    public event Action<int> OnAttack;
    public event Action<int> OnBalloonsChanged;
    public event Action<float> OnStaminaChanged;
    public event Action<int> OnHit;

    private void Awake()
    {
        characterController = GetComponent<CharacterController>();
        Collider = GetComponent<Collider>();

        // Awake caches the child components, so the Indicator, Model, HoldPosition and
        // FillPosition children must already exist in the hierarchy.
        indicatorImage = Indicator.GetComponentInChildren<SpriteRenderer>();
        animator = Model.GetComponentInChildren<Animator>();
        holdBalloon = HoldPosition.GetComponentInChildren<Balloon>();

        fillBalloon = FillPosition.GetComponentInChildren<Balloon>();
    }

    private void OnEnable()
    {
        GameManager.OnPlayerKilled += OnOtherPlayerKilled;
    }

    private void OnDisable()
    {
        GameManager.OnPlayerKilled -= OnOtherPlayerKilled;
    }

    private void Update()
    {
        if (IsAlive)
        {
            RecoverStamina();
            UpdateRolling();
            RecoverCombat();
            UpdateTarget();
            FillingBalloon();
        }
    }

    public void Initialize()
    {
        Health = BaseHealth;
        Stamina = BaseStamina;

        throwPositionX = ThrowPosition.localPosition.x;
        holdPositionX = HoldPosition.localPosition.x;
        fillPositionX = FillPosition.localPosition.x;


        // A zero move clears direction, faces the current target and sets the animator speed to
        // zero.
        Move(Vector3.zero);
        holdBalloon.SetColor(MainColor);
        fillBalloon.SetColor(MainColor);

        // The fill visual is hidden and shrunk so that the tween in StartFillingBalloon always
        // grows from zero.
        FillPosition.localScale = Vector3.zero;
        FillPosition.gameObject.SetActive(false);
        UpdateBalloonCount();

        UI.SetPortrait(Portraits.Idle);
    }

    public void Move(Vector3 movement)
    {
        if (IsAlive && !IsFillingBalloon)
        {
            direction = movement.normalized;

            if (targets.Count > 0)
            {
                // Facing follows the target, not the movement, so the player can walk away while
                // still aiming at it.
                facingDirectionX = Mathf.Sign(CurrentTarget.transform.position.x - transform.position.x);

                Model.localScale = new Vector3()
                {
                    x = facingDirectionX,
                    y = Model.localScale.y,
                    z = Model.localScale.z

                };

                ThrowPosition.localPosition = new Vector3()
                {
                    x = throwPositionX * Mathf.Sign(facingDirectionX),
                    y = ThrowPosition.localPosition.y,
                    z = ThrowPosition.localPosition.z
                };

                HoldPosition.localPosition = new Vector3()
                {
                    x = holdPositionX * Mathf.Sign(facingDirectionX),
                    y = HoldPosition.localPosition.y,
                    z = HoldPosition.localPosition.z
                };

                FillPosition.localPosition = new Vector3()
                {
                    x = fillPositionX * Mathf.Sign(facingDirectionX),
                    y = FillPosition.localPosition.y,
                    z = FillPosition.localPosition.z
                };

                // The fill anchor is turned 180 degrees around Y when facing left, rather than
                // flipped through its scale.
                FillPosition.localEulerAngles = (Mathf.Sign(facingDirectionX) >= 0 ? Vector3.zero : Vector3.up * 180f );
            }

            // Example: with MoveSpeed 5 and RunSpeed 7.5, running gives 7.5. Rolling with
            // RollingMoveFatigue 3 divides this to 2.5, and depleted stamina with fatigue 2 halves
            // it again to 1.25.
            movement.x = direction.x * (IsRunning ? RunSpeed : MoveSpeed) * (IsRolling ? 1f/RollingMoveFatigue : 1f) * (staminaDepleted ? 1f/StaminaDepletedFatigue : 1f);
            movement.z = direction.z * (IsRunning ? RunSpeed : MoveSpeed) * (IsRolling ? 1f / RollingMoveFatigue : 1f) * (staminaDepleted ? 1f/StaminaDepletedFatigue : 1f);
            speed = movement.magnitude;

            // This is 1 when walking and 1.5 when running at default values.
            animator.SetFloat("Speed", speed/MoveSpeed);

            // Gravity is added after speed is measured, so the animator speed never includes the
            // constant downward push.
            movement.y = -Gravity;
            movement *= Time.deltaTime;
            characterController.Move(movement);
        }
    }

    private void Dead()
    {
        GameManager._Instance.PlayerKilled(this);
        animator.SetBool("Lose", true);
        Indicator.gameObject.SetActive(false);
    }

    private void OnOtherPlayerKilled(Player other)
    {
        // The list is fetched again after any kill. The modulo keeps the old index valid; for
        // example, index 2 with two targets left becomes 0.
        targets = GameManager._Instance.GetTargets(this);
        if (targets.Count > 0)
        {
            currentTargetIndex %= targets.Count;
            SelectTarget(currentTargetIndex);
        }
    }

    private void RecoverCombat()
    {
        if(throwTimeout > 0)
        {
            throwTimeout = Mathf.Clamp(throwTimeout - Time.deltaTime, 0, ShotFrequency);
        }
    }

    private void RecoverStamina()
    {        
        if(staminaCooldown > 0)
        {
            // The upper bound is StaminaCooldownDepleted, the longest cooldown StaminaUsed can
            // set.
            staminaCooldown = Mathf.Clamp(staminaCooldown - Time.deltaTime, 0, StaminaCooldownDepleted);
        }
        if(!IsRunning && !IsRolling && staminaCooldown <= 0)
        {
            // Recovery waits for the cooldown to end and for running and rolling to stop. After
            // depletion it runs at 10 per second instead of 1, but staminaDepleted, and with it
            // the slower movement, lasts until stamina is full.
            Stamina = Mathf.Clamp(Stamina += Time.deltaTime * (staminaDepleted ? StaminaDepletedRecoverRate : StaminaRecoverRate), 0, BaseStamina);
            if(staminaDepleted && Stamina >= BaseStamina)
            {
                staminaDepleted = false;
            }
            OnStaminaChanged?.Invoke(Stamina);
        }
    }

    private void StaminaUsed()
    {
        // Called after every spend. Reaching zero sets a 3 second lockout and stops running; any
        // other spend delays recovery by 1 second.
        if(Stamina <= 0)
        {
            staminaDepleted = true;
            staminaCooldown = StaminaCooldownDepleted;
            IsRunning = false;
        }
        else
        {
            staminaCooldown = StaminaCooldownBase;
        }
    }

    public void Action()
    {
        if (IsAlive)
        {
            if (IsAtFountain)
            {
                StartFillingBalloon();
            }
            else
            {
                Attack();
            }
        }
    }

    private void Attack()
    {
        // Every condition must hold: not rolling, throwing or filling, the cooldown elapsed, a
        // target exists, and at least one balloon is left.
        if(!IsRolling && !IsThrowing && throwTimeout <= 0 && targets.Count > 0 && Balloons > 0 && !IsFillingBalloon)
        {
            // The velocity is stored now, so the balloon flies toward where the target stood when
            // Attack ran, not where it stands at spawn time.
            throwForce = Projectile.VelocityByTime(ThrowPosition.position, CurrentTarget.transform.position, ThrowTime);
            animator.SetTrigger("Throw");
            SoundManager._Instance.PlaySFX("throw");
            throwTimeout = ShotFrequency;
            IsThrowing = true;
        }
    }

    public void ExecuteThrow()
    {
        // IsThrowing makes this act at most once per Attack, and a player who dies before the call
        // never releases the balloon.
        if(IsAlive && IsThrowing)
        {
            Balloon balloon = Instantiate(BalloonPrefab, ThrowPosition.position, Quaternion.identity);
            balloon.Launch(this, throwForce, 0f);
            Balloons--;
            UpdateBalloonCount();
            IsThrowing = false;
        }
    }

    public void ShowHandBalloon(bool show)
    {
        holdBalloon.gameObject.SetActive(show);
    }

    private void UpdateBalloonCount()
    {
        OnBalloonsChanged?.Invoke(Balloons);
        animator.SetInteger("Balloons", Balloons);
    }

    public void SetAtFountain(Fountain fountain = null)
    {
        Fountain = fountain;
    }

    private void StartFillingBalloon()
    {
        // Filling needs a fountain, no fill already running, no roll, and room for another
        // balloon.
        if(IsAtFountain && !IsFillingBalloon && !IsRolling&& Balloons < MaxBalloons)
        {
            SoundManager._Instance.PlaySFX("filling");

            IsFillingBalloon = true;
            filledTime = 0;
            animator.SetBool("Reload", IsFillingBalloon);

            FillPosition.localScale = Vector3.zero;
            FillPosition.gameObject.SetActive(true);

            // The tween only animates the visual over FillTime; the filledTime counter in
            // FillingBalloon decides when the balloon is done.
            fillTween = FillPosition.DOScale(Vector3.one, Fountain.FillTime);
        }
    }

    private void FillingBalloon()
    {
        if(IsAtFountain && IsFillingBalloon)
        {
            // The clamp keeps filledTime from passing FillTime, so the check below fires on the
            // frame the full time is reached.
            filledTime = Mathf.Clamp(filledTime + Time.deltaTime, 0, Fountain.FillTime);
            if(filledTime >= Fountain.FillTime)
            {
                FinishFillingBalloon();
            }
        }
    }

    private void CancelFillingBalloon()
    {
        // Roll is the only shown caller, so rolling is the only shown way to interrupt a fill.
        if(IsAtFountain && IsFillingBalloon)
        {
            IsFillingBalloon = false;
            animator.SetBool("Reload", IsFillingBalloon);

            FillPosition.localScale = Vector3.zero;
            FillPosition.gameObject.SetActive(false);

            fillTween?.Kill();
        }
    }

    private void FinishFillingBalloon()
    {
        if(IsAtFountain && IsFillingBalloon)
        {
            fillTween?.Kill();
            FillPosition.localScale = Vector3.zero;
            FillPosition.gameObject.SetActive(false);

            SoundManager._Instance.PlaySFX("filled");

            IsFillingBalloon = false;
            // The clamp keeps the count at or below MaxBalloons.
            Balloons = Mathf.Clamp(Balloons + 1, 0, MaxBalloons);
            animator.SetBool("Reload", IsFillingBalloon);
            UpdateBalloonCount();
        }
    }

    public void Run(bool run)
    {
        // Stamina drains by deltaTime on each call, so Run must be called every frame while held.
        // With RunStaminaRate 2, full stamina of 5 lasts 2.5 seconds. When this guard fails,
        // IsRunning keeps its previous value.
        if(IsAlive && IsMoving && Stamina > 0 && !IsRolling && !IsFillingBalloon) 
        {
            IsRunning = run;

            if (IsRunning)
            {
                Stamina = Mathf.Clamp(Stamina -= RunStaminaRate * Time.deltaTime, 0, BaseStamina);
                OnStaminaChanged?.Invoke(Stamina);
                StaminaUsed();
            }
        }
    }

    public void Roll()
    {
        if (IsAlive)
        {
            // Standing still allows a roll only while filling; the roll then cancels the fill and
            // moves along the last stored direction.
            if (IsMoving || IsFillingBalloon)
            {
                if (!IsRolling && Stamina >= RollStaminaUse)
                {
                    if (IsFillingBalloon)
                    {
                        CancelFillingBalloon();
                    }

                    animator.SetTrigger("Roll");
                    SoundManager._Instance.PlaySFX(Name + "Roll");
                    rollingSpeed = RollSpeed;
                    rollSlowdown = RollBaseSlowdown;
                    IsRolling = true;

                    // A roll costs RollStaminaUse in one step, and the guard above requires at
                    // least that much stamina.
                    Stamina = Mathf.Clamp(Stamina -= RollStaminaUse, 0, BaseStamina);
                    OnStaminaChanged?.Invoke(Stamina);
                    StaminaUsed();
                }
            }
        }
    }

    private void UpdateRolling()
    {
        if (IsRolling)
        {
            // With RollSpeed 10, RollBaseSlowdown 5 and RollSlowdownRate 2, speed first drops by
            // 25 per second and the drop keeps growing, so the roll reaches the 1.5 cutoff after
            // about a third of a second.
            rollingSpeed -= Mathf.Pow(rollSlowdown, RollSlowdownRate) * Time.deltaTime;
            rollSlowdown += Time.deltaTime;
            // This moves the player in addition to Move, which slows its own input during a roll.
            characterController.Move( rollingSpeed * Time.deltaTime * direction);

            if (rollingSpeed <= RollMinSpeedCutoff)
            {
                IsRolling = false;
            }
        }
    }

    public void Hurt(Balloon balloon)
    {
        // The hurt animation plays even when the player is already dead; damage and the death
        // handling only run while alive.
        animator.SetTrigger("Hurt");
        if (IsAlive)
        {
            SoundManager._Instance.PlaySFX(Name + "Sov");
            // Health may go below zero when the damage is larger than the health left.
            Health -= balloon.Damage;
            OnHit?.Invoke(Health);

            if (Health <= 0)
            {
                Dead();
            }
        }
    }

    public void SetTargets(List<Player> newTargets)
    {
        // The list is stored by reference, not copied, and selection restarts at the first target.
        targets = newTargets;
        currentTargetIndex = 0;
        SelectTarget(currentTargetIndex);
    }

    public void SetUI(PlayerUI UI)
    {
        this.UI = UI;
    }

    public void ToggleTarget()
    {
        if (targets.Count > 0)
        {
            currentTargetIndex = (currentTargetIndex + 1) % targets.Count;
            SelectTarget(currentTargetIndex);
        }
    }

    private void SelectTarget(int index)
    {
        // An index the range check rejects leaves both the selection and the indicator color
        // unchanged.
        if (index.InRange(0, targets.Count, Utilities.RangeInclusive.OnlyMin))
        {
            currentTargetIndex = index;
            indicatorImage.color = CurrentTarget.MainColor;
        }
    }

    private void UpdateTarget()
    {
        if (targets.Count > 0)
        {
            // Re-aimed every frame so the indicator follows a moving target.
            Indicator.LookAt(CurrentTarget.transform);
        }
    }

    public void HitPlayer(Player target)
    {
        animator.SetTrigger("Hit");

        // The voice line plays after the 0.5 delay passed to Utilities.Delay, while the hit
        // animation starts at once.
        Utilities.Delay(0.5f, () =>
        {
            SoundManager._Instance.PlaySFX(Name + "Ha");
        });
    }

    /// <summary>
    /// Portrait sprites for this player; Initialize shows Idle through the UI.
    /// </summary>
    [System.Serializable]
    public struct PlayerPortraits
    {
        public Sprite Idle;
        public Sprite Hit;
        public Sprite Hurt;
    }
}
