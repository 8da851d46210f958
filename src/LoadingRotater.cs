/*
 * Spins this object endlessly about its local Z axis, one full turn per second at a constant
 * speed.
 */
using DG.Tweening;
using UnityEngine;

public class LoadingRotater : MonoBehaviour {

    private void Start()
    {
        transform.DOLocalRotate(new Vector3(0, 0, 359), 1f, RotateMode.LocalAxisAdd).SetEase(Ease.Linear).SetLoops(-1, LoopType.Restart);
    }
}
