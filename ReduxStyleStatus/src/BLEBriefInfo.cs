/// <summary>
/// Data-only holder for a device's UUID, name, model and transmission identifiers.
/// </summary>
public class BLEBriefInfo
{
    public string uuid;
    public string name;
    public int model;
    public int deviceNum;
    public int tranType;
    public int deviceType;
}
