// Stand-in for the sky component of the Time of Day asset (TOD_Sky and the parts of it the game reads:
// Cycle.Hour and Components.BillboardTransform); TOD_Animation/TOD_Billboard/TOD_Attributes of the same
// asset are in the game. Plain stand-in: it keeps the hour (noon unless set) and renders nothing.
using UnityEngine;

public class TOD_CycleParameters
{
    public float Hour = 12f;
}

public class TOD_Components
{
    internal TOD_Sky sky;
    private Transform billboardTransform;

    // The transform the sky's billboards (sun, moon) hang under: a child of the sky object.
    public Transform BillboardTransform
    {
        get
        {
            if (billboardTransform == null)
            {
                billboardTransform = new GameObject("Billboards").transform;
                billboardTransform.SetParent(sky.transform, false);
            }
            return billboardTransform;
        }
    }
}

public class TOD_Sky : MonoBehaviour
{
    private static TOD_Sky instance;

    public TOD_CycleParameters Cycle = new TOD_CycleParameters();

    public TOD_Components Components { get; private set; }

    // The sky that was enabled last, or null when none is enabled.
    public static TOD_Sky Instance { get { return instance; } }

    public TOD_Sky()
    {
        Components = new TOD_Components();
        Components.sky = this;
    }

    private void OnEnable()
    {
        instance = this;
    }

    private void OnDisable()
    {
        if (instance == this) instance = null;
    }
}
