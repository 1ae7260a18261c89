/*
 * Fills a HorizontalScrollSnap with one page per entry, then snaps to the start index. Pages can
 * show plain strings (the I18N key is cleared so translation does not overwrite them), I18N keys,
 * or the names of the supported languages. The selection is the snap's current screen index. Pages
 * are added after any existing children of content, and indices count all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class SelectBox : MonoBehaviour
{
    public HorizontalScrollSnap snap;
    public Transform content;
    public Transform prefab;
    public void ReInitNormal(List<string> strs, int start = 0)
    {
        foreach (var str in strs)
        {
            var ins = Instantiate<Transform>(prefab);
            ins.GetComponentInChildren<I18NText>().key = string.Empty;
            ins.GetComponentInChildren<Text>().text = str;
            ins.SetParent(content, false);
        }
        snap.SetScreen(start);
    }
    public void ReInitI18N(string[] strs, int start = 0)
    {
        foreach (var str in strs)
        {
            var ins = Instantiate<Transform>(prefab);
            ins.GetComponentInChildren<I18NText>().key = str;
            ins.SetParent(content, false);
        }
        snap.SetScreen(start);
    }

	public void ReInitLanguageSetting(int start = 0)
	{
		foreach (var lang in I18N.supportedLangOpt)
		{
			var ins = Instantiate<Transform>(prefab);
			ins.GetComponentInChildren<I18NText>().key = string.Empty;
			ins.GetComponentInChildren<Text>().text = I18N.manager.GetTransName(lang);
			ins.SetParent(content, false);
		}
		snap.SetScreen(start);
	}

    public int GetSelected()
    {
        return snap.CurrentScreen();
    }

    public void SetSelected(int index)
    {
        snap.ResetScreen(index);
    }
}
