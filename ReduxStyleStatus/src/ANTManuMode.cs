/// <summary>
/// Plain data holder for manufacturer and model ids, versions and sn.
/// </summary>
public class ANTManuMode
{
    public ushort manufacturerID;
    public ushort modelNumber;
    public int hdVersion;
    public string softVersion;
    public string sn;
}
