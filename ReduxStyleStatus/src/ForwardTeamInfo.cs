/*
 * Builds one row per known player of a team under content. It records each row's InCartoon in
 * cartoonList, after the optional header, for later animation.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class ForwardTeamInfo : MonoBehaviour {

    public Transform content;
    public TeamInfoItem prefab;
    public InCartoon header;
    public List<InCartoon> cartoonList = new List<InCartoon>();

    public void setContent(CircleMatchTeamInfo cmti)
    {
        cartoonList.Clear();
        if(header != null)
        {
            cartoonList.Add(header);
        }
        int count = cmti.players.Count;
        for(int i = 0; i<count; i++)
        {
            CombatMemberInfo info = null;
            if(GameController.manager.combatMan.members.TryGetValue(cmti.players[i], out info))
            {
                TeamInfoItem item = Instantiate(prefab);
                // Earlier rows get higher sorting orders and draw on top of later ones: with three
                // players the orders are 3, 2 and 1.
                item.GetComponent<Canvas>().sortingOrder = count - i;
                item.transform.SetParent(content, false);
                item.setContent(info, i);
                cartoonList.Add(item.GetComponent<InCartoon>());
            }
        }
		StartCoroutine(ShowFirstCartoon());
    }

	IEnumerator ShowFirstCartoon()
	{
		Debug.Log("ShowFirstCartoon");
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
	}
}
