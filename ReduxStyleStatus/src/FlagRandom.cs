/*
 * Once at start, gives each listed flag's material random wave values so the flags don't move in
 * unison.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlagRandom : MonoBehaviour
{
    public List<GameObject> flags;
    // Use this for initialization
    void Start()
    {
        for (int i = 0; i < flags.Count; i++)
        {
            MeshRenderer rd = flags[i].GetComponent<MeshRenderer>();
            if (rd != null && rd.material != null)
            {
                // Reading material creates a copy for this renderer, so each flag gets its own
                // values and the shared material is left unchanged.
                rd.material.SetFloat("_Magnitude", Random.Range(0.75f, 1f));
                rd.material.SetFloat("_Frequency", Random.Range(0.25f, 0.75f));
                rd.material.SetFloat("_InvWaveLength", Random.Range(1f, 1.2f));
            }
        }
    }
}
