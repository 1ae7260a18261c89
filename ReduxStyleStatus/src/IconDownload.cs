/*
 * Downloads a numbered range of PNG images into a local folder, and is marked to run in edit mode
 * as well. Download empties and recreates the target directory, stores its path, then starts a
 * coroutine that fetches baseUrl plus each index plus ".png" one at a time and saves each success
 * under that index.
 */
using UnityEngine;
using System.IO;
using System.Collections;

[ExecuteInEditMode]
public class IconDownload : MonoBehaviour {

	public int start = 0;
	public int end = 0;
	public string baseUrl;

	private string dirName;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// 传入要创建的目录的地址（绝对地址）然后下载相应资源
	/// </summary>
	public void Download(string dirName){
		this.dirName = dirName;//将传入的目录付给类的变量（因为其他函数中也有用到） 

		if (System.IO.Directory.Exists (dirName)) {//如果该目录已经存在，那么删除该目录下的所有文件 
			DirectoryInfo dir = new DirectoryInfo (dirName);
			dir.Delete (true);
		}
		System.IO.Directory.CreateDirectory (dirName);//在相应位置创建目录 
		
		StartCoroutine ("downloading");//开始下载
	}

	IEnumerator downloading(){
		// Both bounds are inclusive: start 3 and end 5 fetch 3.png, 4.png and 5.png. An end below
		// start fetches nothing.
		for (int i = start; i <= end; ++i) {
			string url = baseUrl + i.ToString () + ".png";//下载地址 
			WWW www = new WWW (url);
			yield return www;
			if (string.IsNullOrEmpty (www.error)) {//下载成功的话，创建相应的文件并写入信息 
				FileStream fs = new FileStream (Path.Combine (this.dirName, i.ToString () + ".png"), FileMode.Create, FileAccess.Write);
					fs.Write (www.bytes, 0, www.bytes.Length);
					fs.Close ();
			} else {
					Debug.Log ("===Errorhappened===");//错误报告 
					Debug.Log (url);
					Debug.Log (www.error);
			}
		}
	}
}
