// Stand-in for the Easy Decal asset (namespace ch.sycoforge.Decal): the decal component SceneUtil_SH.cs
// switches on and off. Plain stand-in: a Behaviour that keeps its enabled flag and projects nothing.
using UnityEngine;

namespace ch.sycoforge.Decal
{
    public class EasyDecal : MonoBehaviour
    {
    }
}
