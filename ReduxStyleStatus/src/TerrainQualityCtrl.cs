//LOD
using UnityEngine;

public class TerrainQualityCtrl : MonoBehaviour
{
    /// <summary>
    /// Indexed by quality level, so it needs at least three entries; errorPixel follows the same
    /// rule.
    /// </summary>
    public float[] basemapDistance;

    public float[] errorPixel;

    /// <summary>
    /// Applies the settings for quality levels 0 to 2; any other level leaves the terrain as it is.
    /// Only level 0 turns off trees and foliage. Start calls this once, so it has to be called
    /// again after the quality level changes.
    /// </summary>
    public void UpdateQuality()
    {
        Terrain terrain = GetComponent<Terrain>();

        switch (QualitySettings.GetQualityLevel())
        {
            case 0:
                terrain.basemapDistance = basemapDistance[0];
                terrain.heightmapPixelError = errorPixel[0];
                terrain.drawTreesAndFoliage = false;
                break;
            case 1:
                terrain.basemapDistance = basemapDistance[1];
                terrain.heightmapPixelError = errorPixel[1];
                terrain.drawTreesAndFoliage = true;
                break;
            case 2:
                terrain.basemapDistance = basemapDistance[2];
                terrain.heightmapPixelError = errorPixel[2];
                terrain.drawTreesAndFoliage = true;
                break;

        }
    }

    void Start()
    {
        UpdateQuality();
    }

    // Update is called once per frame
    void Update()
    {
    }
}
