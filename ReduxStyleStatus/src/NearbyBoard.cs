/*
 * Keeps board items in a linked list ordered from largest to smallest CurrentDistance. AddNew
 * places a new item and returns its node. Callers keep that node and call AdjustBoardsPosition
 * after the distance changes to move it back into order, or RemoveFromBoards to take it out.
 * searchDistance and halfCount are only stored here.
 */
using System.Collections.Generic;
using UnityEngine;

public class NearbyBoard
{
    public float searchDistance;
    public int halfCount;
    public LinkedList<BoardItemContent> boards;

    public NearbyBoard(float searchDistance, int halfCount){
        this.searchDistance = searchDistance;
        this.halfCount = halfCount;
        this.boards = new LinkedList<BoardItemContent>();
    }

    /// <summary>
    /// The item goes before the first entry whose distance is equal or smaller, so it comes ahead
    /// of ties. Example: distances 500, 300, 100 and a new 300 give 500, new 300, 300, 100.
    /// </summary>
    public LinkedListNode<BoardItemContent> AddNew(BoardItemContent item){
        var dis = item.CurrentDistance;
        var p = this.boards.First;
        while(p != null){
            if(p.Value.CurrentDistance <= dis){
                break;
            }
            p = p.Next;
        }

        if(p == null){
            return this.boards.AddLast(item);
        } else {
            return this.boards.AddBefore(p,item);
        }
    }

    /// <summary>
    /// Uses the same placement as AddNew, but reuses the existing node so a caller's handle stays
    /// valid.
    /// </summary>
    void _InsertNew(LinkedListNode<BoardItemContent> node){
        var dis = node.Value.CurrentDistance;
        var p = this.boards.First;
        while(p != null){
            if(p.Value.CurrentDistance <= dis){
                break;
            }
            p = p.Next;
        }

        if(p == null){
            this.boards.AddLast(node);
        } else {
            this.boards.AddBefore(p,node);
        }
    }

    public void RemoveFromBoards(LinkedListNode<BoardItemContent> node){
        node.List.Remove(node);
    }

    public void AdjustBoardsPosition(LinkedListNode<BoardItemContent> node){
        var orgList = node.List;
        // A node from another list is moved into this board and placed by a full scan.
        if(orgList != this.boards){
            orgList.Remove(node);
            this._InsertNew(node);
            return;
        }
        if(node.List.Count <= 1){
            return;
        }
        
        var dis = node.Value.CurrentDistance;
        var nextNode = node.Next;
        var preNode = node.Previous;
        // The distance fell below the next entry's, so the node walks toward the end. Example:
        // 500, 300, 100 with the middle entry now at 50 ends as 500, 100, 50.
        if(nextNode != null && dis < nextNode.Value.CurrentDistance){
            while(nextNode!=null){
                if(nextNode.Value.CurrentDistance <= dis){
                    break;
                }
                nextNode = nextNode.Next;
            }
            if(nextNode == null){
                orgList.Remove(node);
                orgList.AddLast(node);
            } else {
                orgList.Remove(node);
                orgList.AddBefore(nextNode,node);
            }
        } else if(preNode != null && dis > preNode.Value.CurrentDistance){
            while(preNode != null){
                if(preNode.Value.CurrentDistance >= dis){
                    break;
                }
                preNode = preNode.Previous;
            }
            if(preNode == null){
                orgList.Remove(node);
                orgList.AddFirst(node);
            } else {
                orgList.Remove(node);
                orgList.AddAfter(preNode,node);
            }
        }
    }
}
