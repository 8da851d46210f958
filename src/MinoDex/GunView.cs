using UnityEngine;
using UnityEngine.UI;

namespace MinoDex
{
    /// <summary>
    /// One seat's gun: its turn, bet and weapon as texts. The pool view hands it out by seat. A drill
    /// or laser won from a fish is the weapon of the gun's next shot.
    /// </summary>
    public class GunView : MonoBehaviour
    {
        public GameObject gunObj;
        public Text betText;
        public Text weaponText;

        // Set by the pool view, which plays a special fish's effect and a bomb.
        internal PoolView pool;
        private string gunName = string.Empty;

        // 201 drill, 202 laser, or 0: the gun itself.
        public int special { get; private set; }

        public void SetBet(int betAmount)
        {
            betText.text = betAmount.ToString();
        }

        public void SetWeapon(string weaponName)
        {
            gunName = weaponName;
            Equip(special);
        }

        public void Move(float angle)
        {
            gunObj.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        /// <summary>
        /// A special weapon goes with the one shot.
        /// </summary>
        public void Shoot(GunShoot gunShoot)
        {
            Move(gunShoot.angle);
            Equip(0);
        }

        /// <summary>
        /// Special type 10 is the stun fish.
        /// </summary>
        public void SendSpecialFish(int specialType)
        {
            if (specialType == 10)
            {
                pool.Stun();
            }
        }

        public void EquipDrill()
        {
            Equip(201);
        }

        public void EquipLaserGun()
        {
            Equip(202);
        }

        public void PreBombExplose(Vector3 position, int param)
        {
            pool.Explode(this, position, param);
        }

        private void Equip(int weapon)
        {
            special = weapon;
            weaponText.text = weapon == 201 ? "Drill" : weapon == 202 ? "Laser" : gunName;
        }
    }
}
