/*
 * Small room records: a seat's queue position and spacing, and a first-in-first-out queue of ids
 * tagged with a match type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class EnterRoomInfo
{
    public int position;    //0:left 横方向排队的位置
    public int row;              //行
    public float space;         //排间隔
}

public class BackAnchorInfo
{
    public MatchType type;
    //状态队列
    private readonly Queue<string> anchorDatas = new Queue<string>();
    public BackAnchorInfo(MatchType type)
    {
        this.type = type;
    }
    public void AddId(string id)
    {
        anchorDatas.Enqueue(id);
    }

    public void AddIds(List<string> ids)
    {
        for (int i = 0; i < ids.Count; i++)
        {
            AddId(ids[i]);
        }
    }

    public string GetId()
    {

        // An empty queue gives an empty string rather than throwing.
        if (anchorDatas.Count > 0)
        {
            return anchorDatas.Dequeue();
        }
        else
        {
            return "";
        }
    }

}
