/*
 * Caches its RectTransform on start and does nothing further with it.
 */
using UnityEngine;

namespace ObvoFen
{
    [RequireComponent(typeof(RectTransform))]
    public class ResizeHandler : MonoBehaviour
    {
        private RectTransform rect;

        void Start()
        {
            rect = GetComponent<RectTransform>();
        }
    }
}
