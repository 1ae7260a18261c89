/*
 * Scrolls the main texture along one axis at scrollSpeed units per second. direction picks
 * vertical or horizontal, and keyOn picks the sign.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
    public float scrollSpeed = 1.0f;
    public bool keyOn = true;
    public bool direction = true;//true:vertical false:horizontal
    public MeshRenderer renderer;
    private float offset;

    // Use this for initialization
    void Start()
    {
        renderer = GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The offset is worked out from total time rather than added up each frame, so changing
        // scrollSpeed makes the texture jump. Speed 0.5 at 4 s gives an offset of 2.
        offset = Time.time * scrollSpeed;
        // Reading material returns this renderer's own copy, so other objects using the same
        // material do not scroll.
        var materialClone = renderer.material;
        if (direction)
        {
            materialClone.SetTextureOffset("_MainTex", new Vector2(offset * 0, offset * (keyOn ? 1 : -1)));
        }
        else
        {
            materialClone.SetTextureOffset("_MainTex", new Vector2(offset * (keyOn ? 1 : -1), offset * 0));
        }
    }
}
