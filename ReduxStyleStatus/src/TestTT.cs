/*
 * QR renders a fixed string into a 256x256 sprite on img. Wat writes a workout FIT file holding a
 * file id, a workout and two steps to EEE.fit in the working directory, and De reads that file
 * back, so Wat must run first. OnM receives each decoded workout step and stores its power or
 * cadence target and its index in the public fields.
 */
using UnityEngine;
using System.IO;
using ZXing;
using ZXing.QrCode;
using Dynastream.Fit;
using UnityEngine.UI;
public class TestTT : MonoBehaviour {

	public int count = 0;
	
	// Use this for initialization
	void Start () {

	
	}
	public float power = 0f;
	public float cadence;
	public int idx = 0;
	// Update is called once per frame
	void Update () {
	}

	public Image img;

	public void QR()
	{
		// Uses error correction level H with no margin.
		BarcodeWriter writer = new BarcodeWriter {
			Format = BarcodeFormat.QR_CODE,
			Options = new QrCodeEncodingOptions {
				Height = 256,
				Width = 256,
				ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.H,
				Margin = 0
			}
		};
		
		
		// The writer's 256x256 output is copied pixel for pixel, so the texture must match that
		// size.
		Texture2D tex = new Texture2D (256, 256);
		var encoded = writer.Write ("http://www.baidu.com");
		tex.SetPixels32 (encoded);
		// Apply pushes the new pixels to the texture; without it the sprite would not show the
		// code.
		tex.Apply ();
		
		img.sprite = Sprite.Create (tex, new Rect (0, 0, 256, 256), new Vector2 (0.5f, 0.5f));
	}

	public void De()
	{
		FileStream fitSource = new FileStream("EEE.fit", FileMode.Open);
		
		Decode decode = new Decode();
		MesgBroadcaster mesgBroadcaster = new MesgBroadcaster();

		// Decode raises one generic message event. The broadcaster sorts messages by type, so only
		// workout steps reach OnM.
		mesgBroadcaster.WorkoutStepMesgEvent += OnM;
		
		decode.MesgEvent += new MesgEventHandler(mesgBroadcaster.OnMesg);
		Debug.Log ("WWW");
		decode.Read(fitSource);
		fitSource.Close ();
		Debug.Log ("END");
	}
	public void OnM(object sender, MesgEventArgs e)
	{
		WorkoutStepMesg mesg = (WorkoutStepMesg)e.mesg;
		count++;
		Debug.Log ("====");
		Debug.Log (mesg.GetMessageIndex ());
		Debug.Log (mesg.GetTargetType ());
		Debug.Log (mesg.GetCustomTargetPowerHigh ());
		Debug.Log (mesg.GetCustomTargetCadenceHigh ());
		Debug.Log (mesg.GetDurationTime());
		// Any target type other than Power is stored as cadence.
		if (mesg.GetTargetType () == WktStepTarget.Power) {
			power = mesg.GetCustomTargetValueHigh().Value;
		} else {
			cadence = mesg.GetCustomTargetValueHigh().Value;
		}
		// With several steps, idx ends up holding the index of the last one decoded.
		idx = mesg.GetMessageIndex().Value;
	}

	public void Wat()
	{
		FileIdMesg fileIdMesg = new FileIdMesg();
		FieldDescriptionMesg fieldDescriptionMesg = new FieldDescriptionMesg();
		
		fileIdMesg.SetType(Dynastream.Fit.File.Workout);
		fileIdMesg.SetManufacturer(255);
		fileIdMesg.SetProduct(0);
		fileIdMesg.SetSerialNumber(1);
		fileIdMesg.SetTimeCreated(new Dynastream.Fit.DateTime(621463080));
		
		WorkoutMesg workoutMesg = new WorkoutMesg();
		workoutMesg.SetNumValidSteps (100);

		WorkoutStepMesg stepMesg = new WorkoutStepMesg ();
		stepMesg.SetMessageIndex (1);
		stepMesg.SetWktStepName ("WOW");
		stepMesg.SetDurationTime (1000);
		stepMesg.SetDurationType (WktStepDuration.Time);
		stepMesg.SetTargetType (WktStepTarget.Power);
		stepMesg.SetCustomTargetValueLow (100);
		stepMesg.SetCustomTargetValueHigh (200);

		WorkoutStepMesg stepMesg2 = new WorkoutStepMesg ();
		stepMesg2.SetMessageIndex (1);
		stepMesg2.SetWktStepName ("WOW");
		stepMesg2.SetDurationTime (1000);
		stepMesg2.SetDurationType (WktStepDuration.Time);
		stepMesg2.SetTargetType (WktStepTarget.Cadence);
		stepMesg2.SetCustomTargetValueLow (50);
		stepMesg2.SetCustomTargetValueHigh (90);

		Encode encoder = new Encode (ProtocolVersion.V20);
		// FileMode.Create replaces any existing EEE.fit.
		FileStream fitDest = new FileStream ("EEE.fit", FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
		encoder.Open(fitDest);
		encoder.Write(fileIdMesg);
		encoder.Write(workoutMesg);
		encoder.Write(stepMesg);
		encoder.Write(stepMesg2);
		// The encoder is closed before the stream so it can finish writing the file.
		encoder.Close();
		
		fitDest.Close();
		
	}
}
