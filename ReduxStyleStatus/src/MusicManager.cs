/*
 * Downloads a workout's music files into a LocalMusic folder under persistentDataPath, then
 * preloads tip clips and step music one item ahead of playback. DownloadMusic has to run first: it
 * sets the shared failCallback, resets both indices and their upper bounds, and starts one
 * LoadMusic coroutine per file. Tips load as AudioClips through LoadMusicWithName into
 * nextTipAudio, which EnterNextTipMusic promotes. Step music is opened as NativeAVPlayer objects,
 * which EnterNextMusic promotes. Every file name passes through GetMusicFilePath, so it must
 * resolve inside that folder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.IO;

public class MusicManager {
    public AudioClip currentTipAudio;
    public AudioClip nextTipAudio;

    public NativeAVPlayer currentMusicAudio;
    public NativeAVPlayer nextMusicAudio;

    private int currentTipIndex = 0;
    private int maxTipIndex = 0;

    private int currentMusicIndex = 0;
    private int maxMusicIndex = 0;

    private Utils.Util.NoneParamFunction failCallback;

    public void StopNativeMusic() {
        if(currentMusicAudio != null) {
            currentMusicAudio.Stop();
            currentMusicAudio = null;
        }
        if(nextMusicAudio != null) {
            nextMusicAudio.Stop();
            nextMusicAudio = null;
        }
    }

    public void EnterNextTipMusic() {
        currentTipAudio = nextTipAudio;

        // Advances only while the next index stays within both maxTipIndex and tipList. Past the
        // end, nextTipAudio is cleared, so the following call promotes null. The load is
        // asynchronous, so until it finishes nextTipAudio still holds the clip just promoted.
        if(currentTipIndex + 1 <= maxTipIndex && currentTipIndex + 1 < GameController.manager.trainingMan.selectedWorkout.tipList.Count) {
            currentTipIndex ++;
            // Indexes tipList with a bound taken from musicFileList.Count - 1 in DownloadMusic,
            // limited also by tipList.Count.
            string name = GameController.manager.trainingMan.selectedWorkout.tipList[currentTipIndex].key;
            GameController.manager.StartCoroutine(LoadMusicWithName(name));
        } else {
            nextTipAudio = null;
        }
    }

    public void EnterNextMusic() {
        // The stop is skipped when current and next are the same player. That happens once the
        // last step is reached, because nextMusicAudio is no longer replaced, and it keeps the
        // final track playing.
        if(currentMusicAudio != nextMusicAudio && currentMusicAudio != null) {
            currentMusicAudio.Stop();
        }

        currentMusicAudio = nextMusicAudio;

        if(currentMusicIndex + 1 <= maxMusicIndex) {
            currentMusicIndex ++;
            string name = GameController.manager.trainingMan.selectedWorkout.stepList[currentMusicIndex].music;
            NativeAVPlayer clip = new NativeAVPlayer();
            string path = GetMusicFilePath(Path.Combine(Application.persistentDataPath, "LocalMusic"), name);
            // If the path is rejected or the player cannot be created, nextMusicAudio keeps its
            // old value.
            if(path != null && clip.Create(path)) {
                nextMusicAudio = clip;
            }
        }
    }

    public void JumpToTipMusic(int idx) {
        Workout workout = GameController.manager.trainingMan.selectedWorkout;
        // The index is stored even when it is out of range, and EnterNextTipMusic later advances
        // from it.
        currentTipIndex = idx;
        if(currentTipIndex >= workout.tipList.Count) {
            return;
        }
        string name = workout.tipList[currentTipIndex].key;
        GameController.manager.StartCoroutine(LoadMusicInitial(name));
    }

    List<Coroutine> corList = new List<Coroutine>();

    IEnumerator LoadMusicInitial(string key) {
        yield return GameController.manager.StartCoroutine(LoadMusicWithName(key));
    }

    private static string GetMusicFilePath(string folder, string name) {
        string fullFolder = Path.GetFullPath(folder);
        string fullPath = Path.GetFullPath(Path.Combine(fullFolder, name));
        // The prefix ends with a separator, so a sibling folder such as LocalMusicOld cannot pass.
        // Example: the name ../x.mp3 resolves to the parent folder, misses the prefix and yields
        // null.
        string prefix = fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? fullFolder : fullFolder + Path.DirectorySeparatorChar;
        if(!fullPath.StartsWith(prefix, System.StringComparison.Ordinal)) {
            return null;
        }
        return fullPath;
    }

    public IEnumerator LoadMusicWithName(string name) {
        string path = GetMusicFilePath(Path.Combine(Application.persistentDataPath, "LocalMusic"), name);
        if(path == null) {
            Debug.LogError("Invalid music file name: " + name);
            failCallback();
            yield break;
        }
        Debug.LogError(path);

        string head = "file:///";
        using(UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(head+path, AudioType.MPEG)) {
            yield return req.SendWebRequest();
            if (req.isNetworkError)
            {
                Debug.LogError(req.error);
                failCallback();
                yield break;
            }

            if (req.isDone) {
                // The loaded clip goes only into nextTipAudio, and callers see it once
                // EnterNextTipMusic promotes it.
                nextTipAudio = DownloadHandlerAudioClip.GetContent(req);
            }
        }
    }

    IEnumerator LoadMusic(string path, string name, Utils.Util.NoneParamFunction callback = null) {
        string folder = Path.Combine(Application.persistentDataPath, "LocalMusic");
        if(!Directory.Exists(folder)) {
            Directory.CreateDirectory(folder);
        }
        string filePath = GetMusicFilePath(folder, name);
        if(filePath == null) {
            Debug.Log("Invalid music file name: " + name);
            failCallback();
            yield break;
        }
        // A file already on disk counts as downloaded and triggers the callback without a request,
        // so the progress count can still reach the total.
        if(File.Exists(filePath)) {
            callback?.Invoke();
            yield break;
        }

        using (UnityWebRequest req = UnityWebRequest.Get(path)){
            yield return req.SendWebRequest();
            if (req.isNetworkError || req.isHttpError)
            {
                Debug.Log(req.error);
                failCallback();
                yield break;
            } else if (req.isDone) {
                // FileMode.Create truncates any existing file before the downloaded bytes are
                // written.
                using (System.IO.FileStream f = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.Write)){
                    f.Write(req.downloadHandler.data,0,req.downloadHandler.data.Length);
                    f.Close();
                    callback?.Invoke();
                }
            }
        }
    }

    public void DownloadMusic(Workout workout, Utils.Util.NoneParamFunction sucCallBack = null, Utils.Util.NoneParamFunction _failCallback = null) {
        // The failure handler is shared by every coroutine this class starts. It hides the loading
        // UI, reports the failure and stops all pending downloads.
        failCallback = delegate(){
            GameController.manager.loadingUI.Hide();
            _failCallback?.Invoke();
            for(int i = 0; i < corList.Count; i++) {
                GameController.manager.StopCoroutine(corList[i]);
            }
            corList.Clear();
        };
        corList.Clear();
        if(workout.musicFileList.Count == 0) {
            sucCallBack?.Invoke();
            return;
        }

        maxTipIndex = workout.musicFileList.Count - 1;
        currentTipIndex = 0;

        maxMusicIndex = workout.stepList.Count - 1;
        currentMusicIndex = 0;

        int totalDownloadCount = workout.musicFileList.Count;
        int downloadCount = 0;
        Debug.Log("开始下载");
        // downloadCount is captured by every callback, so each finished file bumps the same
        // counter. Example: with three files the text shows 1/3, 2/3, then 3/3, and only the third
        // hides the loading UI and calls sucCallBack.
        for(int i = 0; i < workout.musicFileList.Count; i++) {
            var cor = GameController.manager.StartCoroutine(LoadMusic(workout.musicFileList[i].addr, workout.musicFileList[i].key, delegate(){
                downloadCount ++;
                GameController.manager.loadingUI.SetText(I18N.manager.GetText("BLS_63") + downloadCount + "/" + totalDownloadCount);
                if(downloadCount == totalDownloadCount) {
                    // 结束下载
                    GameController.manager.loadingUI.Hide();
                    sucCallBack?.Invoke();
                }
            }));
            corList.Add(cor);
        }
    }
}
