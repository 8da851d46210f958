/*
 * Keeps the round clock. Init loads the elapsed and maximum game time and shows the remaining time
 * as m:ss, SetCurTime advances the clock each frame once StartGame has been called, and EndGame
 * stops it and shows "0:00".
 */
using UnityEngine;
using UnityEngine.UI;

namespace MinoDex.Fish5
{
    public class FrameView : MonoBehaviour
    {
        private Game game;
        private bool gameStart = false;

        /// <summary>
        /// Seconds elapsed in the round; the controller reads this to decide when the round ends.
        /// </summary>
        private double _curTime;

        public double curTime { get { return _curTime; } }

        public FrameView(FishGameController gvc)
        {
        }


        [SerializeField]
        private Text timeText;

        int displayCurrentTime;

        public void Init(Game tempGame)
        {

            this.game = tempGame;
            this._curTime = game.curGameTime;
            // Rounds the remaining time up: curTime 59.2 of 300 leaves 240.8 and shows "4:01". At
            // an exact whole number, Init and SetCurTime differ: curTime 60 shows "4:00" here but
            // "4:01" after SetCurTime.
            displayCurrentTime = _curTime >= game.maxGameTime ? 0 : (int)System.Math.Ceiling(game.maxGameTime - _curTime);
            timeText.text = displayCurrentTime / 60 + ":" + (displayCurrentTime % 60).ToString("00");
        }


        /// <summary>
        /// The clock only moves after StartGame. The display counts down with a +1, so at curTime
        /// 0.4 of 300 it shows "5:00"; the clock stops at "0:00" once curTime reaches maxGameTime.
        /// </summary>
        public void SetCurTime(double deltaTime)
        {
            if (this.gameStart)
            {
                this._curTime += deltaTime;
                displayCurrentTime = _curTime >= game.maxGameTime ? 0 : (int)(game.maxGameTime - _curTime) + 1;

                timeText.text = displayCurrentTime / 60 + ":" + (displayCurrentTime % 60).ToString("00");

                if (_curTime >= game.maxGameTime)
                {
                    this.gameStart = false;
                }
            }

        }

        public void StartGame()
        {
            this.gameStart = true;
        }

        public void EndGame()
        {
            this.gameStart = false;
            timeText.text = "0:00";
        }


    }
}
