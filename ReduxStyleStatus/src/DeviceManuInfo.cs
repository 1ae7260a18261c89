/// <summary>
/// Plain data pair of a ushort manufacturer id and model number.
/// </summary>
public class DeviceManuInfo {
	public DeviceManuInfo() {
	
	}
    public ushort manufactorId;
    public ushort modelNum;
}
