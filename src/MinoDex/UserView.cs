using UnityEngine;
using UnityEngine.UI;

namespace MinoDex
{
    /// <summary>
    /// One seat's player: name, credit and the coin counter that a kill adds to.
    /// </summary>
    public class UserView : MonoBehaviour
    {
        public GameObject coinPos;
        public Text nameText;
        public Text creditText;
        public Text addCoinText;

        public void Show(SeatInfo seat)
        {
            gameObject.SetActive(true);
            nameText.text = seat.username;
            SetCredit(seat.credit);
            addCoinText.text = string.Empty;
        }

        public void SetCredit(double credit)
        {
            creditText.text = credit.ToString("###,###,###,##0.00");
        }

        /// <summary>
        /// Shows the payout for 1 s; type (0 own seat, 1 another player) does not change it.
        /// </summary>
        public void PlayAddCoinEffect(double payout, int type)
        {
            addCoinText.text = "+" + payout.ToString("###,###,###,##0");
            LeanTween.delayedCall(gameObject, 1f, () => addCoinText.text = string.Empty);
        }
    }
}
