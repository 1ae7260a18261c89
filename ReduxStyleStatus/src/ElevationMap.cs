/*
 * Draws a horizontally scrolling elevation strip built from route segments under `parent`, and
 * keeps the player's point at the horizontal centre of the view. Each frame, Update finds the
 * segment for the player's current route and direction, and rebuilds everything from one segment
 * when none matches. MoveCenter then drops a far-left segment, shifts `parent` so the player sits
 * at ViewSize / 2, and appends segments on either side until each half of the view is covered. It
 * also pushes a vertical offset into every segment's material. `allSegs` is re-read after each
 * child change, so its indices match sibling indices. SetPos places rider flags using the
 * `hOffset` from the last MoveCenter.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DG.Tweening;
using Utils;

public class ElevationMap : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start only after Init has built the first segment.
    /// </summary>
    public static ElevationMap instance;
    public ElevationMapSegment prefab;
    public RectTransform parent;
    public float ViewSize = 1000;
    public float ViewHeight = 200;
    public ElevationMapSegment playerInSeg;
    public ElevationMapSegment leftMostSeg;
    public ElevationMapSegment rightMostSeg;
    public ElevationMapSegment[] allSegs;
    public void CreateFlag(MBike bike)
    {
        var flag = Instantiate(flagPrefab);
        flag.transform.SetParent(parent, false);
        flag.Init(bike, this);
        flag.Animate();
    }
    public ElevationFlag flagPrefab;
    /// <summary>
    /// Elevation subtracted from every plotted height; set by MoveCenter and read by SetPos.
    /// </summary>
    private float hOffset;
    /// <summary>
    /// Sums the player's distance from the left edge of its own segment and the lengths of all
    /// segments to its left. Example: a 300-long segment with direction false and distance 100
    /// gives 200; one 150-long segment on the left gives 350, which is below 1000 / 2, so the left
    /// half still needs filling.
    /// </summary>
    bool LeftEmpty(float distanceInSeg)
    {
        float pos = playerInSeg.direction ? distanceInSeg : (playerInSeg.length - distanceInSeg);
        int currIndex = playerInSeg.transform.GetSiblingIndex();
        int leftIndex = leftMostSeg.transform.GetSiblingIndex();
        while (currIndex > leftIndex)
        {
            currIndex--;
            var seg = allSegs[currIndex];
            pos += seg.length;
        }
        return pos < ViewSize / 2;
    }

    bool RightEmpty(float distanceInSeg)
    {
        // Same walk as LeftEmpty but rightward, so the inside-segment distance is flipped the
        // other way.
        float pos = !playerInSeg.direction ? distanceInSeg : (playerInSeg.length - distanceInSeg);
        int currIndex = playerInSeg.transform.GetSiblingIndex();
        int rightIndex = rightMostSeg.transform.GetSiblingIndex();
        while (currIndex < rightIndex)
        {
            currIndex++;
            var seg = allSegs[currIndex];
            pos += seg.length;
        }
        return pos < ViewSize / 2;
    }
    
    bool LeftNonSeen()
    {
        var length = leftMostSeg.length;
        int leftIndex = leftMostSeg.transform.GetSiblingIndex();
        int currIndex = playerInSeg.transform.GetSiblingIndex();
        // Only trims when at least two segments lie left of the player's, so the neighbour to its
        // left is never removed.
        if (leftIndex < currIndex -1)
        {
            if (playerInSeg.transform.localPosition.x - length > 800)
            {
                return true;
            }
        }
        return false;
    }
    public void MoveCenter(float distanceInSeg, float elevationNow)
    {
        if (LeftNonSeen())
        {
            // Detaching first keeps the refresh below from still finding the object, because
            // Destroy only takes effect later in the frame.
            leftMostSeg.transform.SetParent(null);
            Destroy(leftMostSeg.gameObject);
            allSegs = parent.GetComponentsInChildren<ElevationMapSegment>();
            leftMostSeg = allSegs[0];
        }

        float pos = playerInSeg.direction ? distanceInSeg : (playerInSeg.length - distanceInSeg);
        int currIndex = playerInSeg.transform.GetSiblingIndex();
        int leftIndex = leftMostSeg.transform.GetSiblingIndex();
        while (currIndex > leftIndex)
        {
            currIndex--;
            var seg = allSegs[currIndex];
            pos += seg.length;
        }
        // With pos 350 and ViewSize 1000, `parent` moves to x 150, so the player's point lands at
        // 500.
        parent.anchoredPosition = new Vector2(ViewSize / 2 - pos, 0);

        // Clamped at 0 so low ground is not shifted down. With ViewHeight 200, elevation 350 gives
        // hOffset 150 and yOffset 0.75, while elevation 80 gives 0.
        hOffset = Mathf.Max(elevationNow - ViewHeight / 2 , 0);
        var yOffset = hOffset / ViewHeight;

        while (LeftEmpty(distanceInSeg))
        {
            // Asks for the route beyond the left end with the direction inverted, then inverts the
            // returned direction before adding the segment.
            var keyValue = BikeManager.manager.GetPlayer().GetNextRoute(leftMostSeg.route.id, !leftMostSeg.direction);
            AddedLeftSeg(keyValue.Key, !keyValue.Value);
        }
        while (RightEmpty(distanceInSeg))
        {
            var keyValue = BikeManager.manager.GetPlayer().GetNextRoute(rightMostSeg.route.id, rightMostSeg.direction);
            AddedRightSeg(keyValue.Key, keyValue.Value);
        }
  
        foreach (var seg in allSegs)
        {
            seg.Translate(yOffset);
        }
    }

    private void AddedLeftSeg(int routeID, bool direction)
    {
        var seg = Instantiate(prefab);
        seg.Create(BikeManager.manager.routeNet.GetRouteById(routeID), direction);
        seg.transform.SetParent(parent, false);
        // New left segments go to sibling index 0, so `allSegs[0]` stays the left-most.
        seg.transform.SetAsFirstSibling();
        allSegs = parent.GetComponentsInChildren<ElevationMapSegment>();
        leftMostSeg = seg;
    }
    private void AddedRightSeg(int routeID, bool direction)
    {
        var seg = Instantiate(prefab);
        seg.Create(BikeManager.manager.routeNet.GetRouteById(routeID), direction);
        seg.transform.SetParent(parent, false);
        // Inserted directly after the current right-most, even if other children follow it.
        seg.transform.SetSiblingIndex(rightMostSeg.transform.GetSiblingIndex() + 1);
        rightMostSeg = seg;
        allSegs = parent.GetComponentsInChildren<ElevationMapSegment>();
    }

    /// <summary>
    /// Linear search returning the first segment matching both route id and direction, or null.
    /// </summary>
    private ElevationMapSegment GetSeg(int routeID, bool direction)
    {
        foreach (var seg in allSegs)
        {
            if (seg.route.id == routeID && direction == seg.direction)
            {
                return seg;
            }
        }
        return null;
    }
    public void SetPos(ElevationFlag flag, int routeID, bool direciton, float distance)
    {
        var rect = flag.rect;
        var seg = GetSeg(routeID, direciton);
        
        if (seg != null)//in view
        {
            var pos = seg.GetLocalPosition((int)distance, hOffset);

            if (rect.parent != parent)
            {
                rect.SetParent(parent, false);
            }
            var parentPos = parent.anchoredPosition.x;
            var posX = seg.transform.localPosition.x + pos.x;
            // Keeps the flag between 50 and 1040 in view coordinates and tells the flag which edge
            // it is pinned to. Example: with parentPos 150 and posX 950 the sum is 1100, so posX
            // becomes 890 and Rot(1) is called.
            if (parentPos + posX > 1040)
            {
                posX = 1040 - parentPos;
                flag.Rot(1);
            }
            else if (parentPos + posX < 50)
            {
                posX = 50 - parentPos;
                flag.Rot(-1);
            }
            else
            {
                flag.Rot(0);
            }

            rect.anchoredPosition = new Vector2(posX , pos.y);
        }
        else  //not in view
        {
            // set flag position to left or right
            var parentPos = parent.anchoredPosition.x;
            float anchoredPosX = 0.0f;
            float anchoredPosY = rect.anchoredPosition.y;
            // Compares the player's and mirror bike's accumulated distances; beyond ±500 the flag
            // is pinned to the left or right edge, and otherwise x stays 0 with no Rot call.
            if (BikeManager.manager.GetPlayer().AccumulateDistance - BikeManager.manager.GetMirrorBike().AccumulateDistance > (500) )
            {
                anchoredPosX = 50 - parentPos;
                flag.Rot(-1);
            }
            else if (BikeManager.manager.GetPlayer().AccumulateDistance - BikeManager.manager.GetMirrorBike().AccumulateDistance < -500 )
            {
                anchoredPosX = 1040 - parentPos;
                flag.Rot(1);
            }

            rect.anchoredPosition = new Vector2(anchoredPosX, anchoredPosY);
        }
    }

    public void Init(int routeID, float distance, bool direction)
    {
        var seg = Instantiate(prefab);
        seg.Create(BikeManager.manager.routeNet.GetRouteById(routeID), direction);
        seg.transform.SetParent(parent, false);
        playerInSeg = seg;
        leftMostSeg = seg;
        rightMostSeg = seg;
        allSegs = new ElevationMapSegment[] { seg };
    }
    
    void Start()
    {
        Init(BikeManager.manager.GetPlayer().Tracker.route.id, BikeManager.manager.GetPlayer().CurrentDistance, BikeManager.manager.GetPlayer().Direction);
        instance = this;
    }
    // Update is called once per frame
    void Update()
    {
        var me = BikeManager.manager.GetPlayer();
        // A null result means the player has moved onto a route or direction that has no segment,
        // so the strip is rebuilt around the player.
        playerInSeg = GetSeg(me.Tracker.route.id, me.Direction);
        if (playerInSeg == null)
        {
            ResetAll();
        }
        MoveCenter(me.CurrentDistance, me.CurrentElevation);
    }

    void ResetAll()
    {
        Util.DeleteChildren(parent);
        Init(BikeManager.manager.GetPlayer().Tracker.route.id, BikeManager.manager.GetPlayer().CurrentDistance, BikeManager.manager.GetPlayer().Direction);
    }
}
