/*
 * Keeps a live record of which fish are inside the playable area, filled by 2D trigger events from
 * colliders tagged Fish whose parents carry a FishBehavior. Two dictionaries keyed by targetId
 * hold each fish's type and its FishBehavior, and IsValidTarget answers from the type table.
 * Entering adds a fish to both tables, leaving removes it from both and tells the PoolView, and
 * RemoveType also notifies the fish itself.
 */
using System.Collections.Generic;
using UnityEngine;
using MinoDex.Fish5;

namespace MinoDex.Fish10
{
    public class Fish_GameAreaBehavior : MonoBehaviour
    {
        [SerializeField]
        private PoolView poolView;
        /// <summary>
        /// Both tables are created in Start, so calls made before Start find them null.
        /// </summary>
        private Dictionary<int, int> fishTypeDic;
        private Dictionary<int, FishBehavior> fishBehaviorDic;

        // Use this for initialization
        void Start()
        {
            fishTypeDic = new Dictionary<int, int>();
            fishBehaviorDic = new Dictionary<int, FishBehavior>();
        }

        public bool IsValidTarget(int targetId)
        {
            return fishTypeDic.ContainsKey(targetId);
        }

        public Dictionary<int, int> GetFishType
        {
            get { return fishTypeDic; }
        }

        public Dictionary<int, FishBehavior> GetFishBehavior
        {
            get { return fishBehaviorDic; }
        }

        public void RemoveType(int targetId)
        {
            if (fishTypeDic.ContainsKey(targetId))
            {
                fishTypeDic.Remove(targetId);
            }

            if (fishBehaviorDic.ContainsKey(targetId))
            {
                // The fish is notified while it is still reachable through the table. A fish that
                // only leaves the area through OnTriggerExit2D is not notified this way.
                fishBehaviorDic[targetId].NotifyFishRemoved();

                fishBehaviorDic.Remove(targetId);
            }
        }

        public void ResetType()
        {
            // Fresh tables replace the old ones, so a dictionary taken earlier from GetFishType or
            // GetFishBehavior keeps its old contents.
            fishTypeDic = new Dictionary<int, int>();
            fishBehaviorDic = new Dictionary<int, FishBehavior>();
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.tag == "Fish" && other.GetComponentInParent<FishBehavior>() != null)
            {
                int targetId = other.GetComponentInParent<FishBehavior>().fish.targetId;
                int targetType = other.GetComponentInParent<FishBehavior>().FishType;
                // A repeated enter for the same targetId, such as from several colliders on one
                // fish, is skipped, because Add would throw on a duplicate key.
                if (!fishTypeDic.ContainsKey(targetId))
                {
                    fishTypeDic.Add(targetId, targetType);
                }

                if (!fishBehaviorDic.ContainsKey(targetId))
                {
                    fishBehaviorDic.Add(targetId, other.GetComponentInParent<FishBehavior>());
                }
            }
        }
        private void OnTriggerExit2D(Collider2D other)
        {
            if (other.tag == "Fish" && other.GetComponentInParent<FishBehavior>() != null)
            {
                int targetId = other.GetComponentInParent<FishBehavior>().fish.targetId;
                if (fishTypeDic.ContainsKey(targetId))
                {
                    fishTypeDic.Remove(targetId);
                }

                if (fishBehaviorDic.ContainsKey(targetId))
                {
                    fishBehaviorDic.Remove(targetId);
                }

                poolView.NotifyFishExitGameArea(other.GetComponentInParent<FishBehavior>());
            }
        }
    }
}
