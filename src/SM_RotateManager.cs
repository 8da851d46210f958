/*
 * Spins its object about the negative z axis every physics step.
 */
using UnityEngine;

public class SM_RotateManager : MonoBehaviour
{
    public int rotateSpeed = 5;

    private void FixedUpdate()
    {
        this.transform.Rotate(Vector3.back * rotateSpeed);
    }
    
}
