/*
 * Keeps this object on the player's bike every frame and tilts it 270 degrees about local X.
 */
using UnityEngine;
using UnityEngine.UI;
using sync_messages;

public class EquipmentChangeBox : MonoBehaviour
{
    MBike bike;
    void Start()
    {
    }

    void MakeSureBikeExist()
    {
        // The player bike is looked up lazily, so one created after Start is still found.
        if(this.bike == null)
        {
            this.bike = BikeManager.manager.GetPlayer();
        }
    }
    void Update()
    {
        MakeSureBikeExist();
        this.transform.position = bike.transform.position;
        this.transform.rotation = bike.transform.rotation;

        this.transform.Rotate(270.0f, 0.0f, 0.0f);
    }

}
