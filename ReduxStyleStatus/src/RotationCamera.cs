/*
 * Orbits the camera around the second Transform under target. Every frame it turns around world up
 * by speed degrees per second. While the left mouse button is held it adds a drag orbit, and the
 * scroll wheel moves it along its own forward axis.
 */
using System.Threading.Tasks;
using UnityEngine;
using Utils;

public class RotationCamera : MonoBehaviour
{
    // Start is called before the first frame update
    public Transform target;
    Transform target2;

    public int speed;
    void Start()
    {
        Task.Delay(3000);
        // Index 0 of GetComponentsInChildren is target itself, so index 1 is the first descendant.
        // If target has no children this throws IndexOutOfRangeException.
        target2 = target.gameObject.GetComponentsInChildren<Transform>()[1];
    }

    // Update is called once per frame
    void Update()
    {
        // Skips rotation and zoom until target2 has been resolved.
        if (target2 == null) return;
        CameraRotate();
        CameraZoom();
    }


    // 视角旋转控制
    void CameraRotate()
    {
        // camera 绕物体Y轴旋转
        transform.RotateAround(target2.position, Vector3.up, speed * Time.deltaTime);

        float mouseX = Input.GetAxis("Mouse X");
        float mouseY = -Input.GetAxis("Mouse Y");

        // The drag turns 5 degrees per unit of axis movement and is not scaled by frame time.
        if (Input.GetKey(KeyCode.Mouse0))
        {
            // camera 绕物体Y轴旋转
            transform.RotateAround(target2.transform.position, Vector3.up, mouseX * 5);

            // camera 绕物体right轴旋转
            transform.RotateAround(target2.transform.position, transform.right, mouseY * 5);
        }

    }

    // 视角缩放控制
    void CameraZoom()
    {
        //鼠标滚轮参数大于0，代表向上滚动
        if (Input.GetAxis("Mouse ScrollWheel") > 0)
        {
            // Moves a fixed 0.5 units on each frame the wheel moves up, whatever the scroll
            // amount.
            transform.Translate(Vector3.forward * 0.5f);
        }

        //鼠标滚轮参数小于0，代表向下滚动
        if (Input.GetAxis("Mouse ScrollWheel") < 0)
        {
            transform.Translate(Vector3.forward * -0.5f);
        }
    }
}
