/// <summary>
/// Asset bundles of the maps. A BundleMapType value is the map id of its map (map ids 7 and 8
/// are Shanghai and Jiande, see EventInfo.GetPrefix).
/// </summary>
public static class AssetbundleManager
{
    public enum BundleMapType : uint
    {
        GreenwayBundle = 6,
        ShanghaiBundle = 7,
        JiandeBundle = 8,
    }
}
