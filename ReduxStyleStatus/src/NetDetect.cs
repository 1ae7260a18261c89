/*
 * A Unity component whose Update hook, called by the engine every frame, has an empty body.
 */
using UnityEngine;

public class NetDetect : MonoBehaviour
{
    void Update ()
    {
       
    }
}
