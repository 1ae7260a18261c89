/*
 * Fills a popup with a time label and one item copy per workout, clearing the old children of
 * content first. Destroy is deferred to frame end, so the removal loop's index stays valid.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CalendarPopup : MonoBehaviour
{

	public Text timeText;
	public GameObject content;
	public CalendarPopupItem item;

	public void Show(string timeStr, List<PreWorkout> workouts)
	{
		timeText.text = timeStr;
		for (int i = 0; i < content.transform.childCount; i++)
		{
			GameObject go = content.transform.GetChild(i).gameObject;
			Destroy(go);
		}
		for (int i = 0; i < workouts.Count; i++)
		{
			CalendarPopupItem _item = Instantiate(item);
			_item.transform.SetParent(content.transform);
			_item.transform.localPosition = Vector3.zero;
			_item.transform.localScale = Vector3.one;
		}
	}
}
