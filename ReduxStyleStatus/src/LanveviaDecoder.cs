using System;
using UnityEngine;
using System.IO;


public class LanveviaDecoder : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKeyDown (KeyCode.A)) {
			Decode ();
			Debug.Log ("FIN");
		}

	}

	private void Decode(){

		String stPath = Path.Combine( Application.persistentDataPath, "ST"); 

		foreach (var path in Directory.GetFiles(stPath)) {
			// Matches any name ending in "st", with or without the dot and in either case as
			// written. Other files in the folder are skipped.
			if (!path.EndsWith ("st")) {
				continue;
			}
			FileStream stream = new FileStream (path, FileMode.Open);
			// OpenOrCreate does not truncate. A shorter new log leaves the tail of an older one in
			// place.
			FileStream logStream = new FileStream (Path.Combine(stPath, Path.GetFileNameWithoutExtension(path) + ".log"), FileMode.OpenOrCreate);

			LanveviaSTDecoder decoder = new LanveviaSTDecoder (stream, logStream);
			decoder.Decode ();
			stream.Close ();
			logStream.Close ();

		}

	}

}
