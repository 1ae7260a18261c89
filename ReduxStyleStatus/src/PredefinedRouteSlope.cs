/*
 * Serializable group of slope generator arrays tied to one predefined id.
 */
using UnityEngine;

[System.Serializable]
public class PredefinedRouteSlope {

    public SlopeGenerater[] allSlopes;
    public SlopeGenerater[] allDetailSlopes0;
    public SlopeGenerater[] allDetailSlopes1;

    public int predefinedId;
}
