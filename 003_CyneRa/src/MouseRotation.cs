/*
 * Turns the object while the left mouse button is held, and otherwise spins it idly with a looping
 * DOTween tween. Pressing the button kills the idle tween so it does not fight the drag, and
 * releasing starts a new one from the current angles.
 */
using DG.Tweening;
using UnityEngine;

public class MouseRotation : MonoBehaviour
{
    public float speed = 500;
    public float autoRotateSpeed = 1f;
    
    private void Start()
    {
        // Each one-second linear loop adds autoRotateSpeed degrees to X and Y, and Incremental
        // makes each loop start where the last one ended.
        transform.DORotate(transform.localEulerAngles + new Vector3(1,1,0) * autoRotateSpeed, 1, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
    }

    void Update()
    {
        var pressedMouseThisFrame = Input.GetMouseButtonDown(0);
        if (pressedMouseThisFrame)
        {
            //Cancel tweens
            transform.DOKill();
        }
        
        var isMouseHeld = Input.GetMouseButton(0);
        if (isMouseHeld)
        {
            var mouseY = Input.GetAxis("Mouse Y");
            var mouseX = -Input.GetAxis("Mouse X");
            // Degrees this frame = axis delta × speed × deltaTime; for example 0.1 × 500 × 0.016
            // is about 0.8.
            transform.Rotate(new Vector3(mouseY, mouseX, 0) * Time.deltaTime * speed);
        }
        
        var releasedMouseThisFrame = Input.GetMouseButtonUp(0);
        if (releasedMouseThisFrame)
        {
            transform.DORotate(transform.localEulerAngles + new Vector3(1,1,0) * autoRotateSpeed, 1, RotateMode.Fast).SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);  
        }
    }
}
