/*
 * Fills in and animates a modal popup. SetupPanel sets the header from the popup type, hides each
 * text field whose value is empty, sets up the single button and then fades the canvas group in.
 * Pressing the button starts the fade-out and runs the optional action straight away. The
 * GameObject is destroyed once the fade ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace ObvoFen
{
    public class PopupPanelController : MonoBehaviour
    {
        public Text txtTitle;
        public Text txtErrorTitle;
        public Text txtErrorCode;
        public Text txtErrorMessage;
        public Button btnOkay;

        private CanvasGroup canvas;
        private RectTransform rectTransform;

        private void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            // Zero offsets make the rect match its anchors exactly.
            rectTransform.offsetMin = new Vector2(0, 0);
            rectTransform.offsetMax = new Vector2(0, 0);

            // The CanvasGroup must sit on the same object; every show and dismiss step works
            // through it.
            canvas = GetComponent<CanvasGroup>();
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void SetupPanel(PopupType popupType, string txtTitle, string txtCode, string txtMessage, string txtButton_1 = "", System.Action actionButton_1 = null)
        {
            switch (popupType)
            {
                case PopupType.ERROR:
                    this.txtTitle.text = "ERROR";
                    break;
                case PopupType.NORMAL:
                    this.txtTitle.text = string.Empty;
                    break;
                case PopupType.WARNING:
                    this.txtTitle.text = string.Empty;
                    break;
                default:
                    this.txtTitle.text = "ERROR";
                    break;
            }

            // The parameter txtTitle holds the error title and shadows the field of the same name,
            // which is why the field is reached through this.
            if (string.IsNullOrEmpty(txtTitle))
            {
                this.txtErrorTitle.gameObject.SetActive(false);
            }
            else
            {
                this.txtErrorTitle.text = txtTitle;
            }

            if (string.IsNullOrEmpty(txtCode))
            {
                this.txtErrorCode.gameObject.SetActive(false);
            }
            else
            {
                this.txtErrorCode.text = txtCode;
            }

            if (string.IsNullOrEmpty(txtMessage))
            {
                this.txtErrorMessage.gameObject.SetActive(false);
            }
            else
            {
                this.txtErrorMessage.text = txtMessage;
            }

            // With no button label the button is hidden.
            if (!string.IsNullOrEmpty(txtButton_1))
            {
                this.btnOkay.GetComponentInChildren<Text>().text = txtButton_1;
                // Listeners are added, not replaced. The action runs right after the fade-out
                // starts, while the panel still exists.
                this.btnOkay.onClick.AddListener(() =>
                {
                    DismissPanel();
                    if (actionButton_1 != null) actionButton_1();
                });
                this.btnOkay.gameObject.SetActive(true);
            }
            else this.btnOkay.gameObject.SetActive(false);

            ShowPanel();
        }

        private void ShowPanel()
        {
            canvas.blocksRaycasts = true;
            // Killing a running fade keeps a show that interrupts a dismiss from being undone: the
            // dismiss callback, which destroys the panel, never fires.
            canvas.DOKill();
            // Raycasts are blocked from the start, but the panel becomes interactable only when
            // the 0.3 s fade finishes.
            canvas.DOFade(1.0f, 0.3f).OnComplete(() =>
            {
                canvas.interactable = true;
            });
        }

        private void DismissPanel()
        {
            // Interaction stops at once, so the button cannot fire again during the fade-out.
            canvas.interactable = false;
            canvas.DOKill();
            canvas.DOFade(0.0f, 0.3f).OnComplete(() =>
            {
                canvas.blocksRaycasts = false;
                Destroy(gameObject);
            });
        }
    }
}
