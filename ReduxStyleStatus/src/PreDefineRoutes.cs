/*
 * Serializable pairing of a set of spline routes with an id.
 */
using UnityEngine;

[System.Serializable]
public class PreDefineRoutes {

    public CatmullRomSpline[] routes;
    public int id;

}
