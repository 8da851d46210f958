// Stand-in for UnityEngine's built-in components (Unity engine): AudioSource, Sprite, SpriteRenderer, Animator, Collider2D, CanvasGroup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // A device stand-in: nothing is heard; a one-shot is logged with the volume it would sound at; isPlaying stays true
    // while the clip's length has not elapsed in game time.
    public class AudioSource : Behaviour
    {
        bool playingLoop;
        float playingUntil = -1f;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }

        public bool isPlaying
        {
            get { return playingLoop || Time.time < playingUntil; }
        }

        public void Play()
        {
            if (clip == null)
            {
                return;
            }
            playingLoop = loop;
            // Pitch is not applied here: in Unity a pitch of 2 ends the clip in half its length,
            // but this isPlaying stays true for the full clip.length.
            playingUntil = Time.time + clip.length;
        }

        public void PlayOneShot(AudioClip oneShot)
        {
            PlayOneShot(oneShot, 1f);
        }

        public void PlayOneShot(AudioClip oneShot, float volumeScale)
        {
            if (oneShot != null)
            {
                playingUntil = Math.Max(playingUntil, Time.time + oneShot.length);
                Debug.Log("[Audio] " + oneShot.name + " at volume " + volume * volumeScale);
            }
        }

        public void Stop()
        {
            playingLoop = false;
            playingUntil = -1f;
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int fullPathHash, float normalizedTime)
        {
            this.fullPathHash = fullPathHash;
            this.normalizedTime = normalizedTime;
        }

        public int fullPathHash { get; }
        public float normalizedTime { get; }
    }

    // Records what the code asks for (state, speed); no animation is played.
    public class Animator : Behaviour
    {
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        float stateTime;

        public float speed { get; set; } = 1f;
        public string stateName { get; private set; }

        public static int StringToHash(string name)
        {
            int hash = unchecked((int)2166136261u);
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            lock (names)
            {
                names[hash] = name;
            }
            return hash;
        }

        public void Play(string stateName)
        {
            Play(stateName, -1, 0f);
        }

        public void Play(string stateName, int layer, float normalizedTime)
        {
            this.stateName = stateName;
            stateTime = normalizedTime;
        }

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            string found;
            lock (names)
            {
                names.TryGetValue(stateNameHash, out found);
            }
            Play(found, layer, normalizedTime);
        }

        public void Rebind()
        {
            stateName = null;
            stateTime = 0f;
        }

        /// <summary>
        /// The value is dropped in this stub, while Unity stores the parameter for the controller's
        /// transitions to read.
        /// </summary>
        public void SetInteger(string name, int value)
        {
        }

        /// <summary>
        /// normalizedTime stays at the value given to Play because nothing advances stateTime. In
        /// Unity it grows as the state plays and reaches 1 at the state's end.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(stateName == null ? 0 : StringToHash(stateName), stateTime);
        }
    }

    // A box in the XY plane (size scaled by the transform); the engine sends OnTriggerEnter2D/Exit2D when boxes start or stop overlapping.
    public class Collider2D : Behaviour
    {
        public Vector2 size = Vector2.one;

        internal bool Overlaps(Collider2D other)
        {
            // Rotation and offset are not applied, so the box stays axis-aligned around the
            // transform position. Unity's BoxCollider2D turns with its transform and is shifted by
            // its offset.
            Vector2 c1 = transform.position, c2 = other.transform.position;
            Vector3 s1 = transform.lossyScale, s2 = other.transform.lossyScale;
            return Math.Abs(c1.x - c2.x) * 2 < size.x * Math.Abs(s1.x) + other.size.x * Math.Abs(s2.x)
                && Math.Abs(c1.y - c2.y) * 2 < size.y * Math.Abs(s1.y) + other.size.y * Math.Abs(s2.y);
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
