using UnityEngine;

/// <summary>
/// The jersey of a rider model: SetCloth puts the jersey's material (from its EquipResource
/// prefab) on the renderers of this object.
/// </summary>
public class ClothMaterialChanger : MonoBehaviour
{
    public string clothId;
    public Renderer[] clothRenderers = new Renderer[0];

    public void SetCloth(string clothId)
    {
        this.clothId = clothId;
        EquipResource res = GameController.manager.equipMan.GetResource(clothId);
        if (res == null)
            return;
        Material material = res.GetComponentInChildren<Renderer>().sharedMaterial;
        foreach (Renderer r in clothRenderers)
        {
            r.sharedMaterial = material;
        }
    }
}
