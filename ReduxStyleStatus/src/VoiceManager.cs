/*
 * Wraps a GCloudVoice engine for real-time voice rooms. InitVoice creates the engine once and
 * registers its event handlers; later calls only re-send the app info and re-initialise it.
 * JoinRoom, QuitRoom and the mic and speaker methods forward to the engine, and each of them
 * returns early or returns a neutral value while no engine exists.
 */
using UnityEngine;
using System.Collections;
using gcloud_voice;
using UnityEngine.UI;

public class VoiceManager {
	/// <summary>
	/// Passed as the timeout argument to JoinNationalRoom and QuitRoom.
	/// </summary>
	private int timeout = 10000;
    
    private gcloud_voice.IGCloudVoice sVoiceEngine = null;

    /// <summary>
    /// Divisor that turns the engine's raw levels into fractions, so a level of 50 reads as 0.5.
    /// </summary>
    public float voiceLevel = 100f;

    public bool micOpen = false;

    public int speakerVolume = 50;

    public WorkoutAudio workoutAudio;

    /// <summary>
    /// Set from the SetMode result when the engine is first created; SetVolumeDelay waits on it.
    /// </summary>
    public bool initSuc=false;

    /// <summary>
    /// Handlers and real-time mode are set only when the engine is first created, so repeated calls
    /// do not stack handlers. The stored speakerVolume is then applied, directly the first time and
    /// once initSuc is true on later calls.
    /// </summary>
    public void InitVoice()
    {
        string appID = "YOUR_GCLOUD_APP_ID";
        string appKey = "YOUR_GCLOUD_APP_KEY";
        // Uses the logged-in user's id, so userInfo must be set before this runs.
        string push_id = GameController.manager.userInfo.id.ToString();

        if (sVoiceEngine == null)
        {
            sVoiceEngine = GCloudVoice.GetEngine();
            sVoiceEngine.SetAppInfo(appID, appKey, push_id);
            sVoiceEngine.Init();
            sVoiceEngine.OnEvent += new IGCloudVoice.EventUpdateHandler(delegate (GCloudVoiceEvent code, string str) {
                Debug.LogError(code+"______________"+str);
            });


            int retValue = sVoiceEngine.SetMode(GCloudVoiceMode.RealTime);
            initSuc = retValue == (int)GCloudVoiceErr.GCLOUD_VOICE_SUCC;
            sVoiceEngine.OnQuitRoomComplete += new IGCloudVoice.QuitRoomCompleteHandler(delegate (IGCloudVoice.GCloudVoiceCompleteCode code, string roomName, int memberID) {
                Debug.Log("OnQuitRoomComplete : " + code);
            });

            sVoiceEngine.OnJoinRoomComplete += new IGCloudVoice.JoinRoomCompleteHandler(delegate (IGCloudVoice.GCloudVoiceCompleteCode code, string roomName, int memberID) {
                Debug.Log("OnJoinRoomComplete : " + code);
            });
            SetSpeakerLevel(speakerVolume);
            Debug.Log("sVoiceEngine : " + sVoiceEngine);
            return;
        }
        else
        {
            sVoiceEngine.SetAppInfo(appID, appKey, push_id);
            sVoiceEngine.Init();
            GameController.manager.StartCoroutine(SetVolumeDelay());
        }
    }

    IEnumerator SetVolumeDelay()
    {
        yield return new WaitUntil(() => initSuc);
        SetSpeakerLevel(speakerVolume);
    }

    public void Poll()
    {
        if (sVoiceEngine != null)
        {
            sVoiceEngine.Poll();
        }
    }

	public bool JoinRoom(string roomID, bool isAnchor)
    {
        // Blank or whitespace-only ids are rejected and others are trimmed. The result reflects
        // the call's return code, while completion arrives through OnJoinRoomComplete.
        if (roomID.Trim() == "" || sVoiceEngine == null)
        {
            return false;
        }
        int result = sVoiceEngine.JoinNationalRoom(roomID.Trim(), isAnchor ? GCloudVoiceRole.ANCHOR : GCloudVoiceRole.AUDIENCE, timeout);
        Debug.Log(result + " ------ ");
        return result == (int)GCloudVoiceErr.GCLOUD_VOICE_SUCC;
    }

	public void MicOperation(bool open)
	{
        if (sVoiceEngine == null)
        {
            return;
        }
        // Recorded before the engine call so that GetSpeakerLevel knows whether to read the mic.
        micOpen = open;
        if (open)
        {
            sVoiceEngine.OpenMic();
        }
        else
        {
            sVoiceEngine.CloseMic();
        }
	}

    public void SpeakerOperation(bool open)
    {
        if (sVoiceEngine == null)
        {
            return;
        }
        if (open)
        {
            sVoiceEngine.OpenSpeaker();
        }
        else
        {
            sVoiceEngine.CloseSpeaker();
        }
    }

    public bool QuitRoom(string roomID)
    {
        if (roomID.Trim() == "" || sVoiceEngine == null)
        {
            return false;
        }
        return sVoiceEngine.QuitRoom(roomID.Trim(), timeout) == (int)GCloudVoiceErr.GCLOUD_VOICE_SUCC;
    }

	public float GetVoiceLevel()
	{
        if (sVoiceEngine == null)
        {
            return 0f;
        }
        return sVoiceEngine.GetSpeakerLevel() / voiceLevel;
	}

    public float GetSpeakerLevel(bool bFadeOut)
    {
        // Reads the engine's microphone level scaled by voiceLevel, and returns 0 unless
        // MicOperation last opened the mic.
        if (sVoiceEngine == null || !micOpen)
        {
            return 0f;
        }
        return  sVoiceEngine.GetMicLevel(bFadeOut) / voiceLevel;
    }

    public void SetSpeakerLevel(int value)
    {
        // Stored even without an engine so InitVoice can apply it later; workoutAudio receives
        // value / 100, so 50 becomes 0.5.
        speakerVolume = value;
        if (workoutAudio != null)
        {
            workoutAudio.SetVolume((float)value / 100f);
        }

        if (sVoiceEngine == null)
        {
            return;
        }
        sVoiceEngine.SetSpeakerVolume(value);
    }
}
