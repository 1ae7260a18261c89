using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.IO;
using Utils;

public class WorkoutAudio {
	AudioSource audioSource;

	/// <summary>
	/// Remembered so a volume set before the clip loads is applied once LoadMusic finishes.
	/// </summary>
	float volume;

	public void AttachAudioSource(GameObject target)
	{
		audioSource = target.AddComponent<AudioSource>();
	}

	/// <summary>
	/// Assigns the clip and leaves it paused; playback starts only through SetToPlay.
	/// </summary>
	public void PlayClipPerpare(AudioClip clip, double time)
	{
		audioSource.clip = clip;
		audioSource.Pause ();
	}

	public void SetToPlay(float time)
	{
		audioSource.Pause ();
		// Seeks by sample count: 12.5 seconds at 44100 Hz gives sample 551250.
		audioSource.timeSamples = (int)(time * audioSource.clip.frequency); 
		audioSource.Play ();
		Debug.LogWarning (audioSource.time);
	}
		

	public void SetVolume(float v)
	{
		volume = v;
		if (audioSource != null) {
			audioSource.volume = v;
		}
	}




	AudioClip targetClip;
	public IEnumerator LoadMusic(string basename)
	{

		string filePath = GetFilePath (basename);
		using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip ("file://" + filePath, AudioType.OGGVORBIS)) {
			DownloadHandlerAudioClip dh = (DownloadHandlerAudioClip)req.downloadHandler;
			dh.compressed = false;
			dh.streamAudio = true;
			yield return req.SendWebRequest ();
			if (req.isNetworkError) {
				Debug.LogError (req.error);
				yield break;
			}
			if (req.isDone) {
				targetClip = DownloadHandlerAudioClip.GetContent (req);
				PlayClipPerpare (targetClip, 0);
				SetVolume (volume);

			}
		}
	}

		

	static void MakeSureFolderExist()
	{
		string assetsPath = Path.Combine (Application.persistentDataPath, "WorkoutFakeAudioGuide");
		if (!Directory.Exists (assetsPath)) {
			Directory.CreateDirectory (assetsPath);
		}
	}

	static string GetFilePath(string basename)
	{
		return Path.Combine (Path.Combine (Application.persistentDataPath, "WorkoutFakeAudioGuide"), basename);
	}

	public static IEnumerator DownloadRoutine(string url, string basename, string hash, Util.NoneParamFunction callback, Util.NoneParamFunction failed)
	{
		MakeSureFolderExist();
		string filePath = GetFilePath (basename);
		//hash file 
		//if exist, compare

		if (File.Exists (filePath)) {

			string calHash = Util.Md5SumOfFile (filePath);
			Debug.Log ("Cal Hash is " + calHash + "////origin hash is " + hash);
			// The hash comparison ignores case; on a mismatch the stale file is deleted before a
			// fresh download.
			if (calHash.ToLower () == hash.ToLower ()) {
				callback ();
				yield break;
			} else {
				File.Delete (filePath);
			}


		}

		using (UnityWebRequest req = UnityWebRequest.Get(url)) {

			DownloadHandlerFile dh = new DownloadHandlerFile (filePath);
			req.downloadHandler = dh;
			req.SendWebRequest ();
			Debug.Log ("DOWNLOADED FROM " + url);
			ulong lastDownloadedBytes = 0;
			long lastDownloadTime = 0;
			while (true) {
				// Progress is shown as a whole percent; 0.42 shows as 42%.
				GameController.manager.loadingUI.SetText ("训练音频下载中" + (req.downloadProgress * 100).ToString ("0") + "%");
				long curTime = NetManager.GetTime ();

				// The first pass seeds the stall timer so a slow start is timed from now.
				if (lastDownloadTime == 0) {
					lastDownloadTime = curTime;
				}
				// The stall timer resets whenever new bytes arrive; more than 20000 GetTime units
				// with no new bytes aborts the request and calls failed.
				if (req.downloadedBytes > lastDownloadedBytes) {
					lastDownloadTime = curTime;
					lastDownloadedBytes = req.downloadedBytes;
				} else {
					if (curTime - lastDownloadTime > 20000) {
						req.Abort ();
						failed ();
						Debug.Log ("Download Timeout.....");
						yield break;
					}
				}


				// Polls once per frame until the request finishes or reports an error.
				if (req.isDone || req.isNetworkError || req.isHttpError) {
					break;
				}
				yield return null;
			}

			// An error ends in failed; otherwise, once the request is done, callback runs after
			// the file is written.
			if (req.isNetworkError || req.isHttpError) {
				Debug.Log (req.error);
				failed();
				yield break;
			}
			if (req.isDone) {
				Debug.Log ("FILE WRITTEN TO" + filePath);
				callback ();

			}
		}
	}
}
