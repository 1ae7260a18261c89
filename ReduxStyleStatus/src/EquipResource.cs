using UnityEngine;

/// <summary>
/// Resource of one equipment item: on the item's prefab, or added by EquipMan for an avatar image.
/// </summary>
public class EquipResource : MonoBehaviour
{
    public string rid;
    public string type;
    public Sprite theIcon;
    // the dressed bike model needs the multiple-offset placement
    public bool useMultipleOffset;
}
