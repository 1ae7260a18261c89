/*
 * Keeps child particle sizes in proportion to this object's scale. Awake stores each child
 * system's start size, plus its renderer's length and velocity scale if it has a renderer. Update
 * rescales all of them whenever localScale changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleScale : MonoBehaviour
{
    private Vector3 lastScale = Vector3.one;
    /// <summary>
    /// A flat list read back in the order it was filled. The children must stay the same and in the
    /// same order as in Awake, or the indices shift.
    /// </summary>
    private List<float> initialSizes = new List<float>();

    void Awake()
    {
        foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
        {
            initialSizes.Add(ps.startSize);
            ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
            if (psr)
            {
                initialSizes.Add(psr.lengthScale);
                initialSizes.Add(psr.velocityScale);
            }
        }
    }

    void Update()
    {
        // lastScale starts at (1,1,1), so an object that begins at any other scale is rescaled on
        // its first frame.
        if (!Mathf.Approximately(lastScale.x, transform.localScale.x)
             || !Mathf.Approximately(lastScale.y, transform.localScale.y)
             || !Mathf.Approximately(lastScale.z, transform.localScale.z))
        {
            lastScale = transform.localScale;
            Debug.Log("change");
            int i = 0;
            // For example, a scale of (2,2,2) has twice the magnitude of (1,1,1), so every stored
            // value doubles.
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>())
            {
                // Uses the length of the scale vector relative to that of (1,1,1), so a scale of
                // (1,1,1) gives the authored value.
                ps.startSize = initialSizes[i++] * gameObject.transform.localScale.magnitude / Vector3.one.magnitude;
                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                if (psr)
                {
                    psr.lengthScale = initialSizes[i++] * gameObject.transform.localScale.magnitude / Vector3.one.magnitude;
                    psr.velocityScale = initialSizes[i++] * gameObject.transform.localScale.magnitude / Vector3.one.magnitude;
                }

            }
        }
    }
}
