/*
 * Copies the main camera's rotation every frame, so the object stays turned to the view.
 */
using UnityEngine;

public class BillBoard : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        transform.rotation = Camera.main.transform.rotation;
    }
}
