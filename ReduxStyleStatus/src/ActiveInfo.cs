/// <summary>
/// Holds one activity from the server; image activities and text activities fill different fields.
/// </summary>
public class ActiveInfo
{
	public string aid;
	public string title;
	public string type;
	public string detailImageUrl;
	public string simpleImageUrl;
	public string link;
	public string content;
	public long startTime;
	public long endTime;
}
