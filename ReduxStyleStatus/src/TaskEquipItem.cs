/*
 * Fills one reward icon: the label reads x plus count, x1 by default, and the sprite comes from
 * the equipment resource found by rid.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TaskEquipItem : MonoBehaviour
{
    public Image iconImage;
    public Text countText;
    public void SetContent(string rid, int count = 1)
    {
        countText.text = "x" + count;
        EquipResource re = GameController.manager.equipMan.GetResourceByIdDirect(rid);
        
        EquipMan.MakeSureResourceExist(re);
        iconImage.sprite = re.theIcon;
    }
}
