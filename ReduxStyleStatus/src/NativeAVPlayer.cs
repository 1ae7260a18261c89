/*
 * Wraps one player handle per instance. Create checks that the file exists, takes a new ID from a
 * static counter and passes it to the static Create. Play, Stop and SetVolume then forward that ID
 * to the matching static methods. The volume is cached in currentVolume: a SetVolume call with the
 * same value is skipped, and Play reapplies the cached value after starting. A separate coroutine
 * loads an MPEG clip from the LocalMusic folder under persistent data.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class NativeAVPlayer {
    /// <summary>
    /// Shared by all instances and incremented before it is returned, so the first ID is 1.
    /// </summary>
    private static int nextID;
    private static int GenerateID() {
        nextID++;
        return nextID;
    }
    
    private bool prepared;

    private AudioClip clip;

    public float currentVolume = 1;

    private int currentID;

    private bool playing;
    
    IEnumerator LoadMusicWithName(string name)
    {
        var path = Application.persistentDataPath;
        var musicPath = Path.Combine(path, "LocalMusic");
        var finalPath = Path.Combine(musicPath, name);
        Debug.LogError(finalPath);
        using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip("file:///" + finalPath, AudioType.MPEG)) {
            yield return req.SendWebRequest();
            if (req.isNetworkError) {
                Debug.LogError(req.error);
            } else if (req.isDone) {
                prepared = true;
                clip = DownloadHandlerAudioClip.GetContent(req);
            }
        }
    }

    /// <summary>
    /// Anything below 0.01 counts as muted, so 0.005 is mute and 0.01 is not.
    /// </summary>
    public bool IsMute => currentVolume < 0.01f;

    /// <summary>
    /// 创建播放器
    /// </summary>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public bool Create(string filePath) {
        if (!File.Exists(filePath)) {
            return false;
        }

        // Each successful Create replaces currentID, so later calls address only the newest ID.
        currentID = GenerateID();
        NativeAVPlayer.Create(currentID, filePath);
        return true;
    }

    public void Play() {
        if (playing) {
            return;
        }

        NativeAVPlayer.Play(currentID);
        NativeAVPlayer.SetVolume(currentID, currentVolume);
    }
    
    public void Stop() {
        NativeAVPlayer.Stop(currentID);
    }

    public void SetVolume(float volume) {
        // Skips forwarding when the new value is within float tolerance of the cached one.
        if (Mathf.Approximately(volume, currentVolume)) {
            return;
        }
        currentVolume = volume;
        NativeAVPlayer.SetVolume(currentID, volume);
    }

    public static void Create(int id, string filePath) {
    }
    public static void Play(int id) {
    }
    public static void Stop(int id) {
    }
    /// <summary>
    /// 设置音量
    /// </summary>
    /// <param name="id"></param>
    /// <param name="volume"></param>
    public static void SetVolume(int id, float volume) {
    }
}
