using UnityEngine;

namespace MinoDex
{
    /// <summary>
    /// Drifts a fish by a fixed local velocity while its pattern runs; a dead fish stops.
    /// </summary>
    public class PathPatternMove : MonoBehaviour
    {
        public bool isDeath;
        public Vector3 velocity;

        private void Update()
        {
            if (!isDeath)
            {
                transform.localPosition += velocity * Time.deltaTime;
            }
        }
    }
}
