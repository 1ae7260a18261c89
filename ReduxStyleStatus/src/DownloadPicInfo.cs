/// <summary>
/// description:存储下载图片的信息（anchor timestamp url）.
/// </summary>
public class DownloadPicInfo
{
	private string _anchor;
	private int _timestamp;
	private string _url;

	/// <summary>
	/// Gets or sets the anchor.
	/// </summary>
	/// <value>The anchor.</value>
	public string Anchor
	{
		get
		{
			return _anchor;
		}
		set
		{
			_anchor = value;
		}
	}

	/// <summary>
	/// Gets or sets the time stamp.
	/// </summary>
	/// <value>The time stamp.</value>
	public int TimeStamp
	{
		get
		{
			return _timestamp;
		}
		set
		{
			_timestamp = value;
		}
	}

	/// <summary>
	/// Gets or sets the URL.
	/// </summary>
	/// <value>The URL.</value>
	public string Url
	{
		get
		{
			return _url;
		}
		set
		{
			_url = value;
		}
	}
}
