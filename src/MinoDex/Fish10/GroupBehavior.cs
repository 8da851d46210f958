/*
 * Moves one group of fish across the screen for the pool view. SpawnGroup binds pooled
 * FishBehavior children to the group's targets and registers them with the PoolView. It then sets
 * up either a mirrored special pattern played by Animators, for path ids starting with P, C, D or
 * T, or a straight route from the pool's RouteCollection. SwimGroup places the group along that
 * route by game time and reports when the window has passed. SpeedUpGroupPosition hurries the
 * group off, and RemoveFish drops caught fish and hands the group back once it is empty.
 */
using UnityEngine;
using System.Collections.Generic;
using MinoDex.Fish5;

namespace MinoDex.Fish10
{
    public class GroupBehavior : MonoBehaviour
    {
        public TargetObject group { get; private set; }

        private Animator groupAnimator;

        private PoolView pv;

        private List<FishBehavior> fishList;

        private string markedPattern = string.Empty;
        private int markedPatternId = 0;
        private double markedSpawnGameTime;

        private Vector3 startPosition;
        private Vector3 endPosition;

        private Fish_GameAreaBehavior gameArea;

        private bool isSwimming;

        public string pathId = string.Empty;

        public Animator[] specialAnim;
        public bool updateDirection;
        public bool isSpecialG;

        public float randomZaxis;

        void Awake()
        {
            // Needs at least one child; that child's Animator may be missing, which
            // SpeedUpGroupPosition allows for.
            groupAnimator = transform.GetChild(0).GetComponent<Animator>();

            // Each pooled group keeps one random depth between 0 and 50 for its whole life, and
            // UpdateGroupPosition writes it into z.
            randomZaxis = Random.Range(0f, 50f);
        }

        public void SpawnGroup(PoolView poolView, Fish_GameAreaBehavior gameAreaBehavior, TargetObject targetGroup, double curGameTime, bool rotateC)
        {
            gameArea = gameAreaBehavior;

            isSwimming = true;

            group = targetGroup;

            pv = poolView;

            fishList = new List<FishBehavior>();

            // Inactive children are included so that switched-off pooled fish can still be bound.
            List<FishBehavior> fishPool = new List<FishBehavior>(GetComponentsInChildren<FishBehavior>(true));

            for (int i = 0; i < targetGroup.targetInfo.Length; i++)
            {
                // Picks the last remaining pooled fish whose FishType matches this target, or
                // index 0 if none does; for types [A,B,A] and target A it picks index 2. Every
                // remaining fish is initialised with this target along the way, but the picked one
                // is removed right after, so each picked fish keeps the target of its own pass.
                int sameCount = 0;
                for (int j = 0; j < fishPool.Count; j++)
                {
                    if (fishPool[j].FishType == targetGroup.targetInfo[i].targetType)
                    {
                        sameCount = j;
                    }

                    fishPool[j].InitFish(group.targetInfo[i], this, pv, gameArea);
                }

                if (!fishList.Contains(fishPool[sameCount]))
                {
                    fishList.Add(fishPool[sameCount]);
                }

                pv.AddFish(group.targetInfo[i].targetId, fishPool[sameCount]);

                fishPool.RemoveAt(sameCount);
            }

            pathId = targetGroup.pathId;

            // pathId must be non-empty, or Substring throws.
            string markedType = pathId.Substring(0, 1);

            if (markedType == "P" || markedType == "C" || markedType == "D" || markedType == "T")
            {
                string[] sp = targetGroup.pathId.Split('_');

                // The second underscore part chooses the mirroring. Without rotateC, no part or 1
                // keeps normal scale, 2 flips x, 3 flips both axes and 4 flips y. With rotateC, no
                // part or 1 flips y, 2 flips both, and 3 and 4 keep normal scale. Any other value
                // leaves the scale unchanged.
                if (sp.Length < 2)
                {
                    if (!rotateC)
                    {
                        this.transform.localScale = new Vector3(1, 1, 1);
                    }
                    else
                    {
                        this.transform.localScale = new Vector3(1, -1, 1);
                    }
                }
                else
                {
                    if (sp[1] == "1")
                    {
                        if (!rotateC)
                        {
                            this.transform.localScale = new Vector3(1, 1, 1);
                        }
                        else
                        {
                            this.transform.localScale = new Vector3(1, -1, 1);
                        }
                    }
                    else if (sp[1] == "2")
                    {
                        if (!rotateC)
                        {
                            this.transform.localScale = new Vector3(-1, 1, 1);
                        }
                        else
                        {
                            this.transform.localScale = new Vector3(-1, -1, 1);
                        }
                    }
                    else if (sp[1] == "3")
                    {
                        if (!rotateC)
                        {
                            this.transform.localScale = new Vector3(-1, -1, 1);
                        }
                        else
                        {
                            this.transform.localScale = new Vector3(1, 1, 1);
                        }
                    }
                    else if (sp[1] == "4")
                    {
                        if (!rotateC)
                        {
                            this.transform.localScale = new Vector3(1, -1, 1);
                        }
                        else
                        {
                            this.transform.localScale = new Vector3(1, 1, 1);
                        }
                    }
                }
                markedPattern = markedType;

                markedPatternId = 0;
                // An optional third part sets the pattern id and is read with int.Parse, so a
                // non-number throws: P_2_5 gives pattern 5 and plays the state named 5.
                if (sp.Length > 2)
                {
                    markedPatternId = int.Parse(sp[2]);
                }

                markedSpawnGameTime = curGameTime;

                // A single animator jumps to the group's progress: spawnTime 10, sustainTime 20
                // and curGameTime 15 start it at 0.25. With several animators, nothing plays
                // unless curGameTime equals spawnTime exactly.
                if (specialAnim.Length == 1)
                {
                    specialAnim[0].SetInteger("pattern", markedPatternId);
                    specialAnim[0].Play(markedPatternId.ToString(), 0, (float)((curGameTime - group.spawnTime) / group.sustainTime));
                }
                else
                {
                    for (int i = 0; i < specialAnim.Length; i++)
                    {
                        if (curGameTime == group.spawnTime)
                        {
                            specialAnim[i].SetInteger("pattern", markedPatternId);
                            specialAnim[i].Play(markedPatternId.ToString());
                        }
                    }
                }


                isSpecialG = true;
                this.transform.parent = pv.fishHolder.transform;
                this.transform.localPosition = Vector3.zero;
            }
            else
            {
                // isSpecialG is still true from an earlier special spawn of this pooled object, in
                // which case only the parent and position are reset.
                if (isSpecialG)
                {
                    this.transform.parent = pv.fishHolder.transform;
                    this.transform.localPosition = Vector3.zero;
                    return;
                }

                RouteCollection.Path path = pv.rc.GetPath(targetGroup.pathId);

                startPosition = path.start;
                endPosition = path.end;

                this.transform.parent = pv.fishHolder.transform;
                if (!rotateC)
                {
                    this.transform.localScale = new Vector3(1, 1, 1);
                }
                else
                {
                    this.transform.localScale = new Vector3(1, -1, 1);
                }


                if (updateDirection)
                {
                    // Vector2.Angle has no sign, so the sign comes from the x direction: a route
                    // from (0,0) to (1,0) is 90 degrees from up, negated to -90, which turns the
                    // group to face right.
                    this.transform.rotation = Quaternion.Euler(
                        0f,
                        0f,
                        (endPosition.x - startPosition.x > 0 ? -1 : 1) * Vector2.Angle(endPosition - startPosition, Vector2.up)
                        );
                }

                // Positions the group at once, so a group spawned late starts partway along its
                // route.
                UpdateGroupPosition(curGameTime);
            }
        }

        private void AnimatorSetSpawnProgress(string formatData)
        {
            // Only the P pattern reacts. formatData has the form index_progress, so 1_0.5 plays
            // specialAnim[1] at the halfway point of the current pattern.
            if (markedPattern != "P")
            {
                return;
            }
            string[] sp = formatData.Split('_');
            int index = int.Parse(sp[0]);
            float progress = float.Parse(sp[1]);
            specialAnim[index].SetInteger("pattern", markedPatternId);

            float percent = progress;
            specialAnim[index].Play(markedPatternId.ToString(), 0, percent);

        }

        public string GetSpecialPathId()
        {
            // Needs at least three underscore parts; P_2_5 returns 5.
            string[] sp = pathId.Split('_');
            return sp[2];
        }

        private bool UpdateGroupPosition(double currentTime)
        {
            // Inside the window the position is interpolated: spawnTime 10, sustainTime 20 and
            // time 15 put the group halfway from start to end. Before spawnTime the group is
            // hidden. After the window, the method returns true, its only true result, and leaves
            // the group unchanged.
            if (currentTime >= group.spawnTime && currentTime <= (group.spawnTime + group.sustainTime))
            {
                if (!isSpecialG)
                {
                    this.transform.localPosition = startPosition +
                    (endPosition - startPosition) * (float)((currentTime - group.spawnTime) / group.sustainTime);
                }

                // Also runs for special groups, whose x and y are left as their animators set
                // them.
                this.transform.localPosition = new Vector3(this.transform.localPosition.x, this.transform.localPosition.y, randomZaxis);

                this.gameObject.SetActive(true);
            }
            else if (currentTime < group.spawnTime)
            {
                DisableFish();
            }
            else
            {
                return true;
            }

            return false;
        }

        public void SpeedUpGroupPosition()
        {
            // isSwimming lets this run only once per spawn; SpawnGroup sets it again.
            if (!isSwimming)
            {
                return;
            }

            isSwimming = false;

            if (groupAnimator != null)
            {
                groupAnimator.speed = 3;
            }

            foreach (FishBehavior fb in fishList)
            {
                if (fb != null)
                {
                    fb.SpeedUpAnimation();
                    // Fish are taken out of the game area at once, so IsValidTarget stops
                    // accepting them while the group leaves.
                    gameArea.RemoveType(fb.fish.targetId);
                }
            }

            // After the 3-second tween, DisableFish hides the group and moves it back to its start
            // position.
            LeanTween.moveLocal(this.gameObject, endPosition, 3f).setOnComplete(DisableFish);
        }

        void DisableFish()
        {
            this.transform.localPosition = startPosition;
            this.gameObject.SetActive(false);
            foreach (FishBehavior fb in fishList)
            {
                if (fb != null)
                {
                    gameArea.RemoveType(fb.fish.targetId);
                }
            }
        }

        public bool SwimGroup(double curGameTime)
        {
            return UpdateGroupPosition(curGameTime);
        }

        /// <summary>
        /// When the last fish is gone, the whole group is handed back through pv.RemoveGroup.
        /// </summary>
        public void RemoveFish(FishBehavior fb)
        {
            foreach (FishBehavior tempFb in fishList)
            {
                if (tempFb == fb)
                {
                    gameArea.RemoveType(tempFb.fish.targetId);
                }
            }

            fishList.Remove(fb);

            if (fishList.Count == 0)
            {
                pv.RemoveGroup(this);
            }
        }

        public void NotifyGroupTimeOut()
        {
            // Tells each remaining fish that it is removed, but does not change fishList itself.
            foreach (FishBehavior fb in fishList)
            {
                if (fb != null)
                {
                    fb.NotifyFishRemoved();
                }
            }
        }

    }
}
