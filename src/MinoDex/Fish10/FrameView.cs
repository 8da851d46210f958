/*
 * Keeps the round clock and shows it as an m:ss countdown on a Text. Init loads the elapsed time
 * from a Game, and after StartGame each SetCurTime call adds that frame's delta. The clock stops
 * by itself at maxGameTime, or when EndGame sets 0:00.
 */
using UnityEngine;
using UnityEngine.UI;
using GSLibrary.Common.Connection;
using GSLibrary.Arcade.SlotBase;

namespace MinoDex.Fish10
{
    public class FrameView : MonoBehaviour
    {
        private Game game;

        private bool gameStart;

        private double _curTime = 0;
        public double curTime
        {
            get { return _curTime; }
        }

        [SerializeField]
        private Text timeText;

        private int displayCurrentTime;

        public FrameView(FishGameController gvc)
        {
        }

        public void Init(Game tempGame)
        {
            game = tempGame;
            _curTime = game.curGameTime;
            // Init rounds the remaining time up with Ceiling: with maxGameTime 300, a curGameTime
            // of 0 shows 5:00 and 299.2 shows 0:01.
            displayCurrentTime = _curTime >= game.maxGameTime ? 0 : (int)System.Math.Ceiling(game.maxGameTime - _curTime);
            // Minutes are unpadded and seconds use two digits, so 65 seconds reads 1:05.
            timeText.text = (displayCurrentTime / 60) + ":" + (displayCurrentTime % 60).ToString("00");
        }


        public void SetCurTime(double deltaTime)
        {
            if (gameStart)
            {
                _curTime += deltaTime;
                // The +1 rounds the countdown up: with maxGameTime 300 and curTime 10.4, 289 plus
                // 1 gives 290, shown as 4:50. From maxGameTime on it shows 0:00.
                displayCurrentTime = _curTime >= game.maxGameTime ? 0 : (int)(game.maxGameTime - _curTime) + 1;
                timeText.text = (displayCurrentTime / 60) + ":" + (displayCurrentTime % 60).ToString("00");

                if (_curTime >= game.maxGameTime)
                {
                    gameStart = false;
                }
            }
        }

        public void StartGame()
        {
            gameStart = true;
        }

        public void EndGame()
        {
            gameStart = false;
            timeText.text = "0:00";
        }
    }
}
