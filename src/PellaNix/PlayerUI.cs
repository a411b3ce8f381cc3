/*
 * Shows one Player's portrait, health, stamina and balloon count. A FillBar turns a value into an
 * image fill fraction measured against its MaxValue. Setup binds an owner, sizes the bars from its
 * base stats, draws the current values and subscribes to the owner's change events. OnDisable
 * unsubscribes and OnEnable runs Setup again, so the handlers stay attached only while the
 * component is enabled.
 */
using UnityEngine;
using UnityEngine.UI;
namespace PellaNix
{
    public class PlayerUI : MonoBehaviour
    {
        [SerializeField] Image PortraitBackground;
        [SerializeField] Image PortraitCharacter;
        [SerializeField] FillBar HealthBar, StaminaBar;
        [SerializeField] Image[] Balloons = new Image[0];

        /// <summary>
        /// Guards OnEnable and OnDisable so that nothing touches Owner before Setup has run once.
        /// </summary>
        bool setupComplete = false;

        public Player Owner { get; private set; }

        public void Setup(Player owner)
        {
            Owner = owner;
            PortraitBackground.color = Owner.SecondaryColor;
            HealthBar.MaxValue = Owner.BaseHealth;
            StaminaBar.MaxValue = Owner.BaseStamina;
            UpdateBalloons(owner.Balloons);
            UpdateStamina(owner.Stamina);
            UpdateHealth(owner.Health);
            Owner.OnBalloonsChanged += UpdateBalloons;
            Owner.OnStaminaChanged += UpdateStamina;
            Owner.OnHit += UpdateHealth;
            setupComplete = true;
        }

        private void OnEnable()
        {
            // After a disable, Setup runs again: the bars catch up and the handlers subscribe again.
            if (setupComplete) Setup(Owner);
        }

        private void OnDisable()
        {
            if (setupComplete)
            {
                Owner.OnBalloonsChanged -= UpdateBalloons;
                Owner.OnStaminaChanged -= UpdateStamina;
                Owner.OnHit -= UpdateHealth;
            }
        }

        public void SetPortrait(Sprite currentPortrait)
        {
            PortraitCharacter.sprite = currentPortrait;
        }

        public void UpdateHealth(int health) => HealthBar.UpdateFill(health);

        public void UpdateStamina(float stamina) => StaminaBar.UpdateFill(stamina);

        public void UpdateBalloons(int amount)
        {
            // If the amount is larger than the number of images, every balloon is left as it was.
            if (amount <= Balloons.Length)
            {
                for (int i = 1; i <= Balloons.Length; i++)
                {
                    // With 3 images and an amount of 2, images 0 and 1 take MainColor and image 2
                    // becomes clear.
                    Balloons[i - 1].color = i <= amount ? Owner.MainColor : Color.clear;
                }
            }
        }
    }

    public class FillBar : MonoBehaviour
    {
        public int MaxValue = 5;
        public Image Fill;

        public void UpdateFill(float value)
        {
            // fillAmount is a fraction from 0 to 1, and the int MaxValue is promoted to float
            // here. With MaxValue 5, a value of 2 gives 0.4.
            Fill.fillAmount = value / MaxValue;
        }
    }
}
