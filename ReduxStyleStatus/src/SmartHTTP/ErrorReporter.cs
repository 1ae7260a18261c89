/*
 * Sends an error report as a JSON POST to the game server's /api/v2/stuffs/error/log, run as a
 * coroutine on GameController.manager so SendReport returns at once. The object holds the basic
 * fields from CrashJsonBuilder, the type code, the failing address and a content string that joins
 * method, exception and body with '|'.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace SmartHTTP
{
	public class ErrorReporter
	{
		static IEnumerator __SendReport(string rUrl, string rMethod, string rException,
			string rBody, int type/*type 0:代表请求HttpGameJsonError; type 1:代表网路错误. */)
		{
			UnityWebRequest request;
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			LitJson.JsonWriter writer = new LitJson.JsonWriter(sb);
			writer.WriteObjectStart();
			CrashJsonBuilder.Helper.InitBasicStruct(writer);
			writer.WritePropertyName("type");
			writer.Write(type);
			writer.WritePropertyName("addr");
			writer.Write(rUrl);
			writer.WritePropertyName("content");
			string message = rMethod + "|" + rException + "|" + rBody;
			// Content is cut to its first 1024 characters, so a 1500-character message loses its
			// last 476.
			if (message.Length > 1024) // remove too long error message.
			{
				writer.Write(message.Substring(0, 1024));
			}
			else
			{
				writer.Write(message);
			}

			writer.WriteObjectEnd();


			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
			request = new UnityWebRequest(NetworkController.manager.HttpReqUrl + "/api/v2/stuffs/error/log", "POST");
			UploadHandler uploadHandler = new UploadHandlerRaw(bytes);
			uploadHandler.contentType = "application/json";
			request.useHttpContinue = false;
			request.uploadHandler = uploadHandler;
			request.SetRequestHeader("Content-type", "application/json");
			// The Authorization header is added only when a non-empty token is set.
			if (GameController.manager.serverToken != null && GameController.manager.serverToken != "")
			{
				request.SetRequestHeader("Authorization", GameController.manager.serverToken);
			}

			// Only network errors are logged; the request is disposed either way and nothing is
			// retried.
			yield return request.Send();
			if (request.isNetworkError)
			{
				Debug.LogError("Error Sending API Error to Server!");
			}

			request.Dispose();
			request = null;
		}

		public static void SendReport(string rUrl, string rMethod, string rException,
			string rBody, int type = 1)
		{
			// type defaults to 1, the network error code in the comment above.
			GameController.manager.StartCoroutine(__SendReport(rUrl, rMethod, rException, rBody, type));
		}
	}
}
