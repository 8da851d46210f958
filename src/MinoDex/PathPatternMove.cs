using UnityEngine;

namespace MinoDex
{
    /// <summary>
    /// A fish's movement pattern; a dead fish is marked so the pattern stops.
    /// </summary>
    public class PathPatternMove : MonoBehaviour
    {
        public bool isDeath;
    }
}
