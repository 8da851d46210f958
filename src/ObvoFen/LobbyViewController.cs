/*
 * Sizes letterbox blockers so extra-wide or extra-tall screens are trimmed to a 2:1 play area.
 * Awake calls UpdateBlocker, which hides both blockers and then shows only the one for the current
 * orientation. It also stores the offsets it computed. UpdateView later copies those stored
 * offsets onto any other RectTransform, so it only reflects the most recent UpdateBlocker call.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ObvoFen
{
  public class LobbyViewController : Singleton<LobbyViewController>
  {
    public RectTransform RT_HorizontalBlocker;
    public RectTransform RT_VerticalBlocker;
    public CanvasGroup CG_HorizontalBlocker;
    public CanvasGroup CG_VerticalBlocker;

    public Vector2 designResolution;

    #region PRIVATE

    private float calcRatio;
    private float estimateWidth;
    private float estimateHeight;
    private float overWidth;
    private float overHeight;

    private Vector2 finalOffsetMin;
    private Vector2 finalOffsetMax;

    #endregion

    #region METHODS

    protected override void Awake()
    {
      // Runs the Singleton base setup before computing offsets.
      base.Awake();

      UpdateBlocker();
    }

    public void UpdateView(RectTransform rectTransform)
    {
      if (rectTransform != null)
      {
        // Before any UpdateBlocker call these would be the default zero offsets, but Awake
        // computes them first.
        rectTransform.offsetMin = finalOffsetMin;
        rectTransform.offsetMax = finalOffsetMax;
      }
    }

    public void UpdateBlocker()
    {
      Debug.Log("Resolution: " + Screen.width + "x" + Screen.height);

      Reset();

      // A square screen matches neither branch, so both blockers stay hidden from Reset and the
      // stored offsets keep their earlier values.
      if (Screen.width > Screen.height)
      {
        UpdateHorizontalBlocker();
      }
      else if (Screen.height > Screen.width)
      {
        UpdateVerticalBlocker();
      }
    }

    private void UpdateHorizontalBlocker()
    {
      calcRatio = (float)Screen.width / (float)Screen.height;
      // Only aspect ratios above 2.15 are trimmed. Anything at or below it uses zero offsets,
      // leaving the blocker at full size.
      if (calcRatio > 2.15)
      {
        estimateWidth = Screen.height * 2;

        // The excess pixels are scaled to design units. A 2400x1080 screen gives a ratio of 2.22
        // and estimateWidth 2160, so 240 pixels are excess. With designResolution.y 1080 that is
        // 240 units, inset 120 on each side.
        overWidth = (Screen.width - estimateWidth) * (designResolution.y / Screen.height);

        finalOffsetMin = new Vector2(overWidth / 2, 0);
        finalOffsetMax = new Vector2(-overWidth / 2, 0);
      }
      else
      {
        finalOffsetMin = Vector2.zero;
        finalOffsetMax = Vector2.zero;
      }

      RT_HorizontalBlocker.offsetMin = finalOffsetMin;
      RT_HorizontalBlocker.offsetMax = finalOffsetMax;

      RT_VerticalBlocker.offsetMin = Vector2.zero;
      RT_VerticalBlocker.offsetMax = Vector2.zero;

      CG_HorizontalBlocker.alpha = 1;
      CG_HorizontalBlocker.interactable = true;
      CG_HorizontalBlocker.blocksRaycasts = true;
    }

    private void UpdateVerticalBlocker()
    {
      calcRatio = (float)Screen.height / (float)Screen.width;
      if (calcRatio > 2.15)
      {
        estimateHeight = Screen.width * 2;

        // Same idea in portrait. A 1080x2400 screen gives estimateHeight 2160 and 240 excess
        // pixels, scaled by designResolution.y divided by Screen.width.
        overHeight = (Screen.height - estimateHeight) * (designResolution.y / Screen.width);

        finalOffsetMin = new Vector2(0, overHeight / 2);
        finalOffsetMax = new Vector2(0, -overHeight / 2);
      }
      else
      {
        finalOffsetMin = Vector2.zero;
        finalOffsetMax = Vector2.zero;
      }

      RT_VerticalBlocker.offsetMin = finalOffsetMin;
      RT_VerticalBlocker.offsetMax = finalOffsetMax;

      RT_HorizontalBlocker.offsetMin = Vector2.zero;
      RT_HorizontalBlocker.offsetMax = Vector2.zero;

      CG_VerticalBlocker.alpha = 1;
      CG_VerticalBlocker.interactable = true;
      CG_VerticalBlocker.blocksRaycasts = true;
    }

    private void Reset()
    {
      // Both blockers are hidden and made non-interactive, so the orientation branch that follows
      // enables exactly one.
      CG_HorizontalBlocker.alpha = CG_VerticalBlocker.alpha = 0;
      CG_VerticalBlocker.interactable = CG_HorizontalBlocker.interactable = false;
      CG_VerticalBlocker.blocksRaycasts = CG_HorizontalBlocker.blocksRaycasts = false;
    }

    #endregion
  }
}
