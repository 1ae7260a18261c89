using UnityEngine;

public class AnimatorSpeedTumble : MonoBehaviour
{
    Animator anim;
    /// <summary>
    /// Public so it can be set in the Inspector.
    /// </summary>
    public float speed;
    // Use this for initialization
    void Start()
    {
    }
}
