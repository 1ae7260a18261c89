/*
 * Fills one list row with an activity room's name, distance in km and local start time. The detail
 * button builds a 256 by 256 QR code texture for a page address ending in the room id. Any
 * exception while encoding is caught and logged rather than thrown.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using ZXing;
using ZXing.QrCode;

public class MatchItem : MonoBehaviour {

	public Text nameText;
	public Text timeText;

	public ActivityRoom room;

	Sprite sp;

	public void setContent(ActivityRoom r)
	{
		room = r;
		nameText.text = room.name + room.distance.ToString()+"km";
		long ticks = room.rstart;        
		DateTime dt1970 = new DateTime(1970,1,1,0,0,0,0);
		// Milliseconds are converted to whole seconds and to local time at that instant, the same
		// way as in MatchDetail.
		DateTime dt = dt1970.AddSeconds(ticks/1000);
		dt = dt.ToLocalTime();
		timeText.text = dt.ToString("yyyy/M/d HH:mm");
	}

	public void detailButtonOnClick()
	{
        string urlbase = "http://wx.activity.example/activity/";
		urlbase += room.rid.ToString();
		print("urlbase"+urlbase);

		int size = 256; //this will give ourselves a decent sized qr code.
		Sprite temp_sp = null;

		try{
            QrCodeEncodingOptions op = new QrCodeEncodingOptions();
            op.Height = size;
            op.Width = size;
            // Level L is the lowest error-correction level, which gives the fewest modules. A
            // margin of 0 leaves no quiet zone around the code.
            op.ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L;
            op.Margin = 0;

            var writer = new BarcodeWriter { Format = BarcodeFormat.QR_CODE, Options = op };

			Texture2D texture = new Texture2D(size, size,TextureFormat.ARGB32,false);

            var colors = writer.Write(urlbase);
			texture.SetPixels32(colors);
			texture.Apply();

            temp_sp = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
		}
		catch(System.Exception e)
		{
			Debug.Log(e.ToString());
		}
	}
}
