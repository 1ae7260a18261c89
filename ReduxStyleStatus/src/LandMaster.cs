/*
 * Streams terrain blocks on an xCount × yCount grid, keeping the 5×5 cells around the focus cell
 * loaded. World x and y are turned into a clamped cell, with x optionally mirrored. Cells entering
 * the window load asynchronously from Resources, and cells leaving it are destroyed. `landDict`
 * maps a cell index to its instance, or to null while loading. Nothing happens on devices
 * reporting under 1500 MB of system memory.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LandMaster : MonoBehaviour
{
    public int xCount = 60;
    public int yCount = 50;
    public bool xRevert = true;
    public Transform landParent;
    public float xSize=200;
    public float ySize=200;
    public float baseX=4735;
    public float baseY=5570;
    Dictionary<int, GameObject> landDict = new Dictionary<int, GameObject>();
    public int lastFocusX = -1;
    public int lastFocusY = -1;

    public void ShowLands(float xPos,float yPos)
    {
        if (SystemInfo.systemMemorySize < 1500)
        {
            return;
        }
        xPos-=baseX;
        yPos-=baseY;
        // Example: xPos 5135 minus baseX 4735 gives 400, which is cell 2, and mirroring makes it
        // 57. Negative offsets truncate toward zero and clamp to 0.
        int x = (int)(xPos / xSize);
        x = Mathf.Clamp(x, 0, xCount - 1);
        if (xRevert)
        {
            x = (xCount - 1) - x;
        }
        int y = (int)(yPos / ySize);
        y = Mathf.Clamp(y, 0, yCount - 1);
        _ShowLands(x, y);
    }
    void _ShowLands(int xIndex,int yIndex)
    {
        if(lastFocusX == xIndex && lastFocusY == yIndex)
        {
            return;
        }
        // Create runs before Remove, and both run before the focus update, because Remove needs
        // the previous focus to find cells that left the window.
        CreateAroundItem(xIndex, yIndex);
        RemoveAroundItem(xIndex, yIndex);
        lastFocusX = xIndex;
        lastFocusY = yIndex;
    }
    void CreateAroundItem(int xIndex,int yIndex)
    {
        for (int x = xIndex-2; x <= xIndex+2; x++)
        {
            for (int y = yIndex-2; y <= yIndex+2; y++)
            {
                if (x >= 0 && x < xCount && y >= 0 && y < yCount)
                {
                    // Example: x 57, y 3 and xCount 60 give index 237, which loads "DX_0238".
                    int index =y*xCount+ x;
                    if(!landDict.ContainsKey(index))
                    {
                        // The key is reserved while loading, so a cell left before then is skipped
                        // when loading completes.
                        landDict[index] = null;
                        StartCoroutine(CreateItem(index));
                    }
                    
                }
            }
        }
    }
    void RemoveAroundItem(int xIndex, int yIndex)
    {
        for (int x = lastFocusX - 2; x <= lastFocusX + 2; x++)
        {
            for (int y = lastFocusY - 2; y <= lastFocusY + 2; y++)
            {
                if (x >= 0 && x < xCount && y >= 0 && y < yCount)
                {
                    int index = y * xCount + x;
                    // Only cells from the old window that lie outside the new one are dropped.
                    if(Mathf.Abs(x-xIndex)>2 || Mathf.Abs(y-yIndex)>2)
                    {
                        GameObject land;
                        if (landDict.TryGetValue(index, out land) && land != null)
                        {
                            Destroy(land);
                        }
                        landDict.Remove(index);
                    }
                }
            }
        }
    }
    IEnumerator CreateItem(int index)
    {
        var request = Resources.LoadAsync("SceneBlocks/DX_" + (index + 1).ToString("0000"), typeof(GameObject));
        yield return request;
        GameObject existing;
        // A missing key means the cell was dropped while loading; a non-null value means it is
        // already filled.
        if (!landDict.TryGetValue(index, out existing) || existing != null)
        {
            yield break;
        }
        landDict[index] = GameObject.Instantiate(request.asset as GameObject, landParent, false);
    }
}
