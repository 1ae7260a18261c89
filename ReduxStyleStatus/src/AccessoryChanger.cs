using UnityEngine;

/// <summary>
/// One equipment slot of a bike model (type: "bicycle", "helmet", "glasses", "jerseys" ...).
/// SetGear puts the item's model (its EquipResource prefab, found by resource id) under this
/// object in place of the previous one; with no resource id only the item worn changes.
/// </summary>
public class AccessoryChanger : MonoBehaviour
{
    public string type;
    public MBike selfBike;

    // the item worn
    public string eid;

    private GameObject model;

    public string gearID
    {
        get { return eid; }
    }

    public void SetGear(string eid, string rid = "")
    {
        this.eid = eid;
        if (string.IsNullOrEmpty(rid))
            return;
        EquipResource res = GameController.manager.equipMan.GetResource(rid);
        if (res == null)
            return;
        if (model != null)
            Destroy(model);
        model = Instantiate(res.gameObject, transform);
    }
}
