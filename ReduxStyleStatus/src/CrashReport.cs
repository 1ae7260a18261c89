/*
 * Finds crash folders in the working directory and uploads the dump, error log and player log from
 * each to cloud storage. For the player log it also posts the stored key to the game server, then
 * deletes the folder. CrashReport starts ReportHelper.Process on a worker thread. Every network
 * call that needs a coroutine is handed to the main thread through UnityThreadHelper.Dispatcher,
 * and the worker blocks on a ManualResetEvent until a callback signals it. The result field
 * carries the outcome of the server post from the coroutine back to the worker. A failure in one
 * folder is logged, leaves that folder on disk and does not stop the others.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using LitJson;
using SmartHTTP;
using System.Text.RegularExpressions;
using UnityEngine.Networking;
using Qiniu.IO;
using Qiniu.Http;
using UnityThreading;
using System.Threading;

class ReportHelper
{
	/// <summary>
	/// Written by APIUpload on the main thread and read by the worker only after the event is
	/// signalled; false means the error-log post failed or could not be built.
	/// </summary>
	private bool result;
	public ReportHelper()
	{
	}
	/// <summary>
	/// Looks only at immediate subdirectories of the current directory and returns an empty list
	/// when none match.
	/// </summary>
	private List<string> GetCrashFolderList()
	{
		string curDir = Directory.GetCurrentDirectory();
		string[] allDirs = Directory.GetDirectories(curDir);
		List<string> crashDirs = new List<string>();

		foreach(string dir in allDirs)
		{
			if (IsCrashLogFolder(dir))
			{
				crashDirs.Add(dir);
			}
		}
		return crashDirs;
	}

	private void UploadFilesOfFolder(string folderFullName)
	{
		string[] allFiles = Directory.GetFiles(folderFullName);
		// Built once per folder, so every file from the same folder shares one prefix of user id
		// followed by the local time, with month and day not zero-padded.
		string treePrefix = "UNITY_CRASH_" + GameController.manager.userInfo.id.ToString() + System.DateTime.Now.ToString("yyyy-M-d_HH:mm:ss") + "_";

		foreach(string filePath in allFiles)
		{
			if (!File.Exists(filePath)) {
				continue;
			}
			FileInfo file = new FileInfo(filePath);
			long fileSize = file.Length;

			// 5242880 is 5 × 1024 × 1024 bytes, so files over 5 MiB are skipped.
			if (fileSize > 5242880) {
				continue;
			}

			// Only these three names are uploaded, compared case-insensitively; every other file
			// is ignored but still deleted with the folder.
			if (file.Name.ToLower() != "crash.dmp" && file.Name.ToLower() != "error.log" && file.Name.ToLower() != "output_log.txt") {
				continue;
			}


			IOClient client = new IOClient();
			PutExtra extra = new PutExtra();

			string key = treePrefix + file.Name;
			string upToken = string.Empty;

			StringBuilder sb = new StringBuilder();
			JsonWriter jw = new JsonWriter(sb);

			jw.WriteObjectStart();
			jw.WritePropertyName("key");
			jw.Write(key);
			jw.WritePropertyName("size");
			jw.Write(fileSize);
			jw.WritePropertyName("code");
			// The code field is an MD5 digest of the storage key wrapped in two fixed strings,
			// computed by NetworkController.
			jw.Write(NetworkController.manager.Md5Sum("SALT_PREFIX." + key + ".SALT_SUFFIX"));
			jw.WriteObjectEnd();

			byte[] body = Encoding.UTF8.GetBytes(sb.ToString());

			// StartCoroutine has to run on the main thread, so the request is dispatched there and
			// the lambda hands back the event the worker will wait on.
			var output_read = UnityThreadHelper.Dispatcher.Dispatch(() =>
			{
				var e = new ManualResetEvent(false);
				GameController.manager.StartCoroutine(SmartHTTP.SmartHTTP.POST(NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/record/uptoken", GameController.manager.serverToken, body, (data2) => {
					try {
						upToken = (string)data2; 
					} finally {
						e.Set();
					}
				}, (code) => {
					e.Set();
				}));
				return e;
			});
			// Wait blocks until the dispatched lambda has returned the event, then WaitOne gives
			// either callback up to 5 seconds to signal it.
			ManualResetEvent myEvent = output_read.Wait();
			myEvent.WaitOne(5000);

			// A timeout or the error callback leaves upToken empty, and the exception abandons the
			// rest of this folder, so Process logs it and skips the delete.
			if (upToken == string.Empty) {
				throw new System.Exception("GET UPLOAD TOKEN FAILED...!!!");
			}


			// The file upload runs synchronously on the worker thread with the token obtained
			// above.
			PutRet ret = client.PutFile(upToken, key, file.FullName, extra);
			if (!ret.OK)
			{
				throw new System.Exception("Upload to qiniu Failed: " + key);
			}

			// This test is case-sensitive, unlike the filter above, so only a file named exactly
			// output_log.txt is reported to the server.
			if (file.Name == "output_log.txt") 
			{

				var output_send = UnityThreadHelper.Dispatcher.Dispatch(() =>
				{
					try {
						var e = new ManualResetEvent(false);
						// Reset before each post so a true left over from an earlier file cannot
						// count as success.
						result = false;
						StringBuilder sb2 = new StringBuilder();
						JsonWriter jw2 = new JsonWriter(sb2);
						jw2.WriteObjectStart();
						CrashJsonBuilder.Helper.InitBasicStruct(jw2);
						jw2.WritePropertyName("type");
						jw2.Write(0);
						jw2.WritePropertyName("addr");
						jw2.Write(ret.key);

						jw2.WritePropertyName("content");
						jw2.Write(string.Empty);
						jw2.WriteObjectEnd();

						byte[] body2 = Encoding.UTF8.GetBytes(sb2.ToString());
						GameController.manager.StartCoroutine(APIUpload(body2, e, this));
						return e;
					} catch {
						result = false;
						return new ManualResetEvent(true);
					}
				});

				ManualResetEvent myEvent2 = output_send.Wait();
				// No timeout here: the worker waits until APIUpload signals the event, whether the
				// request succeeds or fails.
				myEvent2.WaitOne();
				if (!result) {
					throw new System.Exception("upload crash log to server error");
				}
				Debug.Log("UPLOADING FINISHED .... ");
			}
		}
	}

	/// <summary>
	/// Posts the JSON body with the server token as Authorization when there is one, sets h.result
	/// and then signals e to release the waiting worker.
	/// </summary>
	private IEnumerator APIUpload(byte[] body, ManualResetEvent e, ReportHelper h)
	{
		using (UnityWebRequest request = new UnityWebRequest(NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/error/log", "POST"))
		{
			try {
				Debug.Log(System.Text.Encoding.UTF8.GetString(body));
				UnityEngine.Networking.UploadHandler uploader = new UploadHandlerRaw(body);
				uploader.contentType = "application/json";
				request.useHttpContinue = false;
				request.uploadHandler = uploader;
				request.downloadHandler = new DownloadHandlerBuffer();
				request.SetRequestHeader("Content-type", "application/json");
				if (GameController.manager.serverToken != null && GameController.manager.serverToken != string.Empty) {
					request.SetRequestHeader("Authorization", GameController.manager.serverToken);
				}
			} catch {
				e.Set();
				h.result = false;
				throw;
			}
			yield return request.Send();

			// The result is written before e.Set so the worker reads the final value once it
			// wakes.
			h.result = true;
			if (request.isError)
			{
				Debug.LogError("Error Sending API Error to Server!");
				h.result = false;
			}
			e.Set();

			byte[] results = request.downloadHandler.data;
			string utfResult = Encoding.UTF8.GetString(results);
			Debug.Log(utfResult);
		}
	}

	private void DeleteFolder(string folderFullName)
	{
		// Recursive delete removes the whole folder, including files that were skipped.
		Directory.Delete(folderFullName, true);
		Debug.Log(folderFullName);
	}

	private bool IsCrashLogFolder(string folderFullName)
	{
		// Matches names that start with 2 followed by at least one digit: "21abc" matches, while
		// "2" alone and "x21" do not.
		Regex regex = new Regex(@"^2\d+", RegexOptions.IgnoreCase);

		if (regex.IsMatch(Path.GetFileName(folderFullName)))
		{
			return true;
		}

		return false;
	}
	
	/// <summary>
	/// The outer try covers listing the directory; the inner try isolates each folder so that one
	/// failure leaves only that folder undeleted.
	/// </summary>
	public void Process()
	{
		try
		{
			List<string> cfl = GetCrashFolderList();
			foreach (string folder in cfl)
			{
				try {
						UploadFilesOfFolder(folder);
						DeleteFolder(folder);
				} catch (System.Exception ex) {
					logError(ex);
				}
			}
		}
		catch (System.Exception ex)
		{
			logError(ex);
		}

	}

	private void logError(System.Exception e)
	{
		UnityThreadHelper.Dispatcher.Dispatch(()=> 
			{
				Debug.LogError("[CRASH Repoter]: ------------------");
				Debug.LogError(e);
			}
		);	
	}

}

public class CrashReport : MonoBehaviour {
	public CrashReport () {
	}

    // Runs once at startup after all objects have initialized.
    void Start()
    {
		// A separate thread keeps the helper's blocking waits off the main thread, which has to
		// stay free to run the dispatched coroutines those waits depend on.
		UnityThreadHelper.CreateThread(new Action(() =>
				{
					ReportHelper helper = new ReportHelper();
					helper.Process();
				}
			)
		);
    }
}
