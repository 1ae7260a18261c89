/*
 * Rotates the gear preview by dragging. Pointer down records the press position and the camera
 * angle. While the pointer is held, Update sets the angle to that start angle plus the horizontal
 * mouse travel times ratio. With ratio 0.5, moving 40 pixels right adds 20 degrees, and
 * EquipmentCamera then orbits by the change.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GearMouseRot : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    bool isHold = false;
    Vector2 startPos;

    public EquipmentCamera theCamera;

    float initAngleOfCamera;

    public float ratio = 1f;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (isHold)
        {
            float detaX = Input.mousePosition.x - startPos.x;
            if (!Mathf.Approximately(0.0f, detaX))
            {
                theCamera.angle = initAngleOfCamera + detaX * ratio;
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        isHold = true;
        startPos = eventData.position;

        initAngleOfCamera = theCamera.angle;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        isHold = false;
    }
}
