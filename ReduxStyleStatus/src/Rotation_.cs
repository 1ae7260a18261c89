/*
 * Turns the object about one chosen local axis at f_Speed degrees per second, scaled by frame
 * time.
 */
using UnityEngine;

public class Rotation_ : MonoBehaviour
{
    public enum AXIS { X, Y, Z };
    public AXIS m_Axis = AXIS.X;
    public float f_Speed = 100.0f;
    Vector3 rotate;
    // Use this for initialization
    void Start()
    {
        // The axis and speed are read only here, so changing them after Start has no effect.
        switch (m_Axis)
        {
            case AXIS.X:
                rotate = new Vector3(f_Speed, 0f, 0f);
                break;
            case AXIS.Y:
                rotate = new Vector3(0f, f_Speed, 0f);
                break;
            case AXIS.Z:
                rotate = new Vector3(0f, 0f, f_Speed);
                break;
            default:
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(rotate * Time.deltaTime);
    }
}
