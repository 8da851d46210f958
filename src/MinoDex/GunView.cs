using UnityEngine;
using UnityEngine.UI;

namespace MinoDex
{
    /// <summary>
    /// One seat's gun: its turn, bet and weapon as texts. The pool view hands it out by seat.
    /// </summary>
    public class GunView : MonoBehaviour
    {
        public GameObject gunObj;
        public Text betText;
        public Text weaponText;

        public void SetBet(int betAmount)
        {
            betText.text = betAmount.ToString();
        }

        public void SetWeapon(string weaponName)
        {
            weaponText.text = weaponName;
        }

        public void Move(float angle)
        {
            gunObj.transform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        public void Shoot(GunShoot gunShoot)
        {
            Move(gunShoot.angle);
        }

        public void SendSpecialFish(int specialType)
        {
            SetWeapon("Special " + specialType);
        }

        public void EquipDrill()
        {
            SetWeapon("Drill");
        }

        public void EquipLaserGun()
        {
            SetWeapon("Laser");
        }

        public void PreBombExplose(Vector3 position, int param)
        {
            SetWeapon("Bomb " + param);
        }
    }
}
