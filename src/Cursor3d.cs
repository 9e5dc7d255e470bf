/*
 * Drives the editor cursor's transform. It holds a current and a previous grid position and
 * orientation, and animation rises from 0 to 1 as UpdateVisual blends between them. ClearAnimation
 * makes the current pose the new starting point.
 */
using UnityEngine;

public class Cursor3d : MonoBehaviour
{
    public Vector3Int currentPos;
    public Orientation currentOrientation;
    public Vector3Int lastPos;
    
    public Orientation lastOrientation;
    public float animation;

    public bool isEnabled;

    public Level level;


    public void ResetPos()
    {
        currentPos = Vector3Int.zero;
        lastPos = Vector3Int.zero;
        // Both poses start equal, so there is nothing to animate.
        currentOrientation = new Orientation();
        lastOrientation = new Orientation();
        animation = 0f;
    }

    public void ClearAnimation()
    {
        animation = 0f;
        lastPos = currentPos;
        lastOrientation = new Orientation(currentOrientation);
    }

    public void UpdateVisual()
    {
        gameObject.SetActive(isEnabled);
        if (!isEnabled)
        {
            return;
        }
        // Animation 0 shows lastPos and 1 shows currentPos.
        transform.position = BlockContents.Lerp(animation, currentPos, lastPos);
        transform.rotation = Quaternion.Lerp(Quaternion.LookRotation(lastOrientation.forward, lastOrientation.up), Quaternion.LookRotation(currentOrientation.forward, currentOrientation.up), animation);
    }

    public void UpdateAnimationTimer(float dt)
    {
        animation += dt;
        // Capped at 1, so the cursor rests on the current pose once the animation is done.
        animation = Mathf.Min(animation, 1f);
    }
}
