/*
 * Spins three transforms slowly about local Y. Each frame it maps their Y angles into the -180 to
 * 180 range. When a transform has drifted far enough from its stored reference angle, it is
 * snapped 90 degrees further. hasMove and oldAngles carry this per-index state between frames.
 */
using EasyRoads3Dv3;
using UnityEngine;

public class Rotation_HXS : MonoBehaviour
{
    public float speed = 0.001f;
    public Transform[] hxsTransforms;
    private Vector3 rotate;
    public float startAngle = -10;
    float[] hxsAngles = new float[3];
    bool[] hasMove = new bool[3];
    /// <summary>
    /// These starting references match the default startAngle of -10.
    /// </summary>
    float[] oldAngles = new float[] { -10,-10,-10};

    // Start is called before the first frame update
    void Start()
    {
        rotate = new Vector3(0,-10,0);
        hxsTransforms[0].localRotation = Quaternion.Euler(0, startAngle, 0);
        hxsTransforms[1].localRotation = Quaternion.Euler(0, startAngle, 0);
        // Indices 0 to 2 are written directly and the state arrays hold three slots, so
        // hxsTransforms needs exactly three entries.
        hxsTransforms[2].localRotation = Quaternion.Euler(0, startAngle, 0);
    }

    // Update is called once per frame
    void Update() {
        

        for (int i = 0, length = hxsTransforms.Length; i < length; i++) {
            float y = hxsTransforms[i].localEulerAngles.y;
            // For example, 350 becomes -10 and 90 stays 90.
            hxsAngles[i] = (y < 180 ? y : y - 360);
        }
        
        for (int i = 0, length = hxsTransforms.Length; i < length; i++) {
            // This reference is stored after the first snap: 50, 20 and -10 for i = 0, 1 and 2.
            var oldAngle = 50 - i * 30;

            if (!hasMove[i]) {
                // The first-snap threshold grows with the index: 30, 60 and 90 degrees.
                if (System.Math.Abs(hxsAngles[i] - oldAngles[i]) > 30 * (i + 1)) {
                    
                    hxsTransforms[i].localRotation = Quaternion.Euler(0, hxsAngles[i] + 90f, 0);
                    hasMove[i] = true;
                    oldAngles[i] = oldAngle;
                }
            } else {
                // After the first snap, a drift beyond 90 snaps again, and oldAngles keeps the
                // reference stored at the first snap.
                if (System.Math.Abs(hxsAngles[i] - oldAngles[i]) > 90) {
                    hxsTransforms[i].localRotation = Quaternion.Euler(0, hxsAngles[i] + 90f, 0);

                }
            }
        }
        foreach (var t in this.hxsTransforms) {
            // rotate is (0,-10,0), so the default speed of 0.001 turns each transform by -0.01
            // degrees per frame, not scaled by deltaTime.
            t.Rotate(rotate * speed);
        }
    }
}
