/*
 * Starts Cheer at a random point on every enable, so copies animate out of step.
 */
using UnityEngine;

public class AnimTimeCtrl : MonoBehaviour
{
    public Animator anim;

    void OnEnable()
    {        
        anim.Play("Cheer", 0, Random.Range(0f, 1f));
    }
}
