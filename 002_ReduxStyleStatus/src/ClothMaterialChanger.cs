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
        if (string.IsNullOrEmpty(clothId))
            return;
        EquipResource res = GameController.manager.equipMan.GetResource(clothId);
        if (res == null)
            return;
        Renderer source = res.GetComponentInChildren<Renderer>();
        if (source == null)
            return;
        foreach (Renderer r in clothRenderers)
        {
            if (r != null)
                r.sharedMaterial = source.sharedMaterial;
        }
    }
}
