/*
 * While the animator's alertType is 2, centers the object horizontally and sets its y to -height/2
 * plus rate screen heights. Rate 0 gives -height/2 and rate 1 gives height/2, the screen's middle.
 * The screen size is read once in Start, and disabling resets rate to 0.
 */
using UnityEngine;

public class AlertSlide : MonoBehaviour
{

    private float distanceY;

    public float rate = 0;

    public Animator anim;

    private Vector3 oriPos;

    private void Start()
    {
        rate = 0;
        var width = Screen.width;
        var height = Screen.height;

        oriPos = new Vector3(width * 0.5f, height * -0.5f, 0);
        distanceY = height;
    }

    private void Update()
    {
        if(anim.GetInteger("alertType") != 2)
        {
            return;
        }

        var x = oriPos.x;
        var y = oriPos.y + this.distanceY * rate;
        this.transform.position = new Vector3(x, y, this.transform.position.z);
    }

    private void OnDisable()
    {
        rate = 0;
    }

}
