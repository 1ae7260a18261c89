// Stand-in for TangentSolver (the Unify wiki helper CatmullRomSpline.cs calls after building a road mesh
// to fill in its tangents). Plain stand-in: the engine stand-in's Mesh holds no normals or tangents and
// nothing is lit, so there is nothing to compute or store.
using UnityEngine;

public static class TangentSolver
{
    public static void Solve(Mesh theMesh)
    {
    }
}
