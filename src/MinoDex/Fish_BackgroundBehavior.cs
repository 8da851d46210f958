using UnityEngine;

namespace MinoDex
{
    /// <summary>
    /// Shows one background per map. A check with time left in the round (joining a table) shows
    /// the map at once; a check at a new round only marks it, and ChangeBackground switches to it.
    /// </summary>
    public class Fish_BackgroundBehavior : MonoBehaviour
    {
        [SerializeField]
        private GameObject[] backgrounds;

        private int shownMap = -1;
        private int nextMap = -1;

        public void CheckBackground(int mapId, float leftTime = 0)
        {
            nextMap = mapId;
            if (leftTime > 0 || shownMap < 0)
            {
                ChangeBackground();
            }
        }

        public void ChangeBackground()
        {
            if (nextMap < 0)
            {
                return;
            }
            shownMap = nextMap;
            nextMap = -1;
            for (int i = 0; i < backgrounds.Length; i++)
            {
                backgrounds[i].SetActive(i == shownMap % backgrounds.Length);
            }
        }
    }
}
