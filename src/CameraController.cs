/*
 * Keeps the camera on a pivot object each time UpdateCamera is called. In editor mode the pivot
 * follows the cursor, and in play mode it follows the player. The pivot's up is turned toward the
 * target's up, and then scroll zoom and mouse orbit are applied to the camera as the pivot's
 * child. After that the camera is detached again. Any other game mode returns right after the
 * camera is parented. At zero zoom the view is first-person and the player's object is hidden.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    public Game game;
    public Camera cam;
    public float zoom;
    public float zoomMin;
    public float zoomMax;
    public float zoomSpeed;
    public float mouseSensitivity;
    public float angleDeadzone;
    /// <summary>
    /// The pivot is made from camOriginPrefab the first time it is needed.
    /// </summary>
    GameObject camOrigin;

    /// <summary>
    /// The player object hidden for first-person view. It is shown again on the next play-mode
    /// call.
    /// </summary>
    GameObject hiddenObj;


    StaticAssets staticAssets;
    public void UpdateCamera()
    {
        if(camOrigin == null)
        {
            staticAssets = GameObject.FindObjectOfType<StaticAssets>();
            camOrigin = GameObject.Instantiate(staticAssets.camOriginPrefab);
        }
        // Parenting makes localEulerAngles relative to the pivot. The camera is unparented near
        // the end.
        cam.transform.parent = camOrigin.transform;
        if(game.level == null)
        {
            return;
        }


        if (game.gameMode == Game.GameMode.editor)
        {
            camOrigin.transform.position = game.cursor.transform.position;
            EnforceOriginRotation(game.cursor.transform.rotation);
        }
        else if (game.gameMode == Game.GameMode.play)
        {
            BlockContents player = game.level.GetPlayerOrLast();
            // The camera follows only when the returned block is a Player.
            if (player.type == BlockContents.BlockType.Player)
            {
                if(player.go != null)
                {
                    camOrigin.transform.position = player.go.transform.position + player.go.transform.up * 0.25f;
                    EnforceOriginRotation(player.go.transform.rotation);
                }
                else if(player.orientation != null)
                {
                    // Without a scene object, the grid position and orientation are used, lifted
                    // 0.25 along up.
                    camOrigin.transform.position = player.pos + player.orientation.up * 0.25f;
                    EnforceOriginRotation(Quaternion.LookRotation(player.orientation.forward, player.orientation.up));
                }
            }
        }
        else
        {
            return;
        }

        float zoomDelta = Input.mouseScrollDelta.y;

        zoom -= zoomDelta * zoomSpeed;
        // The lower bound is 0 rather than zoomMin, so scrolling can reach the first-person snap
        // zone.
        zoom = Mathf.Clamp(zoom, 0, zoomMax);

        float desiredZoom;
        // With zoomMin 2, a zoom of 0.8 snaps to 0 for first-person, and 1.5 is raised to 2.
        if(zoom < zoomMin / 2f)
        {
            desiredZoom = 0f;
        }
        else
        {
            desiredZoom = Mathf.Clamp(zoom, zoomMin, zoomMax);
        }

        Vector2 mouseDelta = new Vector2(Input.GetAxisRaw("Mouse X"), Input.GetAxisRaw("Mouse Y"));

        Vector3 desiredAngle = cam.transform.localEulerAngles;

        // Euler angles come back in 0..360. Wrapping to -180..180 turns 350 into -10 so the pitch
        // clamp works.
        while (desiredAngle.x > 180)
        {
            desiredAngle.x -= 360;
        }
        while (desiredAngle.x < -180)
        {
            desiredAngle.x += 360;
        }

        desiredAngle.x -= mouseDelta.y * mouseSensitivity;
        desiredAngle.y += mouseDelta.x * mouseSensitivity;
        desiredAngle.z = 0;

        // Third-person pitch stays between angleDeadzone and 90 - angleDeadzone, so it only looks
        // down. First-person can also look up.
        if (desiredZoom > 0f) desiredAngle.x = Mathf.Clamp(desiredAngle.x, angleDeadzone, 90 - angleDeadzone);
        else desiredAngle.x = Mathf.Clamp(desiredAngle.x, -90 + angleDeadzone, 90 - angleDeadzone);

        cam.transform.localEulerAngles = desiredAngle;

        // The camera sits desiredZoom units behind the pivot along its view direction.
        cam.transform.position = camOrigin.transform.position - (cam.transform.forward * desiredZoom);

        cam.transform.parent = null;

        if (game.gameMode == Game.GameMode.play)
        {
            BlockContents player = game.level.GetPlayerOrLast();
            if (player.type == BlockContents.BlockType.Player && player.go != null)
            {
                if(hiddenObj != null)
                {
                    // The previously hidden object is shown again before visibility is decided for
                    // this frame.
                    hiddenObj.SetActive(true);
                }
                if (player.go != null)
                {
                    player.go.SetActive(desiredZoom > 0f);
                    if (desiredZoom <= 0f)
                    {
                        hiddenObj = player.go;
                    }
                    else
                    {
                        hiddenObj = null;
                    }
                }
            }
        }
        
    }

    void EnforceOriginRotation(Quaternion target)
    {
        // Applies only the shortest rotation that takes the pivot's up onto the target's up. This
        // keeps the heading set by mouse orbit.
        Quaternion deltaRot = Quaternion.FromToRotation(camOrigin.transform.up, target * Vector3.up);
        camOrigin.transform.rotation = deltaRot * camOrigin.transform.rotation;
    }
}
