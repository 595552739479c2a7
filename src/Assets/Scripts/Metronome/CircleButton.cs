/*
 * Turns a click or touch on the collider named "Big" into a tempo: the angle of the hit point
 * around a centre 0.4 units below the origin selects a BPM and a dial angle for
 * MainMetronome.SetBPM.
 */
using UnityEngine;

public class CircleButton : MonoBehaviour
{
    public MainMetronome mainMetro;

    private Camera mainCamera;
    private RaycastHit hit;
    private void Awake()
    {
        mainCamera = GameObject.Find("UI Root (2D)/Camera").GetComponent<Camera>();
    }

    private void Update()
    {
        if (mainCamera != null)
        {
            // Every touch present this frame is tested, not only new ones, so dragging keeps
            // updating; the mouse counts only on the frame its button goes down.
            if (Input.touchCount > 0)
            {
                for (int i = 0; i < Input.touchCount; i++)
                {
                    Ray ray = mainCamera.ScreenPointToRay(Input.GetTouch(i).position);

                    if (Physics.Raycast(ray, out hit))
                    {
                        if (hit.collider.name == "Big")
                        {
                            Calculating(hit);
                        }
                    }
                }
            }
            else if (Input.GetMouseButtonDown(0))
            {
                Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

                if (Physics.Raycast(ray, out hit))
                {
                    if (hit.collider.name == "Big")
                    {
                        Calculating(hit);
                    }
                }
            }
        }
    }

    private void Calculating(RaycastHit hit)
    {
        float angle = (180 / Mathf.PI) * Mathf.Atan2(hit.point.y + 0.4f, hit.point.x);

        if (angle == 0)
        {
            mainMetro.SetBPM(194, 0);
        }
        else if (angle == 180 || angle == -180)
        {
            mainMetro.SetBPM(76, 180);
        }
        else if (angle > -70)
        {
            // Angle is in degrees from -180 to 180; e.g. 90 gives 194 - 59.06 = 134.94, truncated
            // to 134, and -60 gives 233.
            mainMetro.SetBPM((int)(194 - (angle * 0.65625f)), (int)angle);
        }
        else if (angle <= -110 && angle > -180)
        {
            mainMetro.SetBPM((int)(30f - ((angle + 110f) * 0.65625f)), (int)angle);
        }
        else if (angle > -85)
        {
            // Angles from -110 to -70 form a gap: above -85 snaps to 240 at -70, below -95 snaps
            // to 30 at -110, and -95 to -85 changes nothing.
            mainMetro.SetBPM(240, -70);
        }
        else if (angle < -95)
        {
            mainMetro.SetBPM(30, -110);
        }
    }
}
