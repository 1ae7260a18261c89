/*
 * Drives one tile in an equipment grid. SetContent loads the icon and the lock and discount marks.
 * Update keeps the lock, worn and selection marks in step with the player's data every frame. A
 * click makes the tile the shared EquipmentUI.selectedItem and calls the stored callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Utils;

public class EquipItem : MonoBehaviour, UnityEngine.EventSystems.IPointerClickHandler
{
	public GameObject disCountObj;
	public GameObject lockObj;
	public GameObject dressObj;
	public Image outlineImage;
	public Image equipImage;
	public EquipInfo equipInfo;
	private bool selected;
	private Util.NoneParamFunction _click;
	private string curEquipType;

	public void SetContent(EquipInfo info, string equipType, Util.NoneParamFunction click)
	{
		var level = GameController.manager.memberShipInfo.GetLevel(GameController.manager.userInfo.experience);
		curEquipType = equipType;
		equipInfo = info;
		lockObj.SetActiveFast(equipInfo.state == 0);
		// The discount mark needs a locked item, a positive discount price below the original, and
		// a player level at least the item's level.
		disCountObj.SetActiveFast(equipInfo.state == 0 && equipInfo.goldDiscount < equipInfo.goldOriginal && equipInfo.goldDiscount > 0 && !(level < equipInfo.level));
		Sprite equipIcon;
		try
		{
			var res = GameController.manager.equipMan.GetResource(equipInfo.rid);
			EquipMan.MakeSureResourceExist(res);
			equipIcon = res.theIcon;
		}
			catch (System.Exception)
		{
			equipIcon = null;
		}
		equipImage.sprite = equipIcon;
		_click = click;
	}

	// The old gear screen's item: shown through the same marks, its owned state (1) unlocks it.
	public EquipmentItem theItem;

	public void SetContent(EquipmentItem item, string equipType)
	{
		theItem = item;
		// The EquipmentItem is wrapped into an EquipInfo. No callback is passed, so clicking such
		// a tile only changes the selection.
		SetContent(new EquipInfo { type = equipType, eid = item.eid, rid = item.rid, name = item.name, intro = item.intro, state = item.state, level = item.level, goldOriginal = item.gold }, equipType, null);
	}

	void Update()
	{
		lockObj.SetActiveFast(equipInfo.state == 0);
		if (curEquipType != "dress")
		{
			dressObj.SetActiveFast(GameController.manager.userInfo.equipmentDict [equipInfo.type].eid == equipInfo.eid);
		}
		else
		{
			dressObj.SetActiveFast(GameController.manager.userInfo.dressInfo != null && GameController.manager.userInfo.dressInfo.eid == equipInfo.eid && GameController.manager.userInfo.dressInfo.visible);
		}

		lockObj.SetActiveFast(equipInfo.state == 1 ? false : true);
		// The selected flag makes the outline colour change only when the selection moves onto or
		// off this tile, not on every frame.
		if (!selected && EquipmentUI.selectedItem == this)
		{
			selected = true;
			outlineImage.color = Utils.Util.ColorFromString("#FFD836FF");
		}
		else if (selected && EquipmentUI.selectedItem != this)
		{
			selected = false;
			outlineImage.color = Utils.Util.ColorFromString("#000000FF");
		}
	}

	public void OnPointerClick(PointerEventData data)
	{
		// Clicking the tile that is already selected does nothing, so the callback runs only when
		// the selection changes.
		if (EquipmentUI.selectedItem == this) return;
		EquipmentUI.selectedItem = this;
		if (_click != null)_click();
	}
}
