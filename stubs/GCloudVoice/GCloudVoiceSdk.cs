// Stand-in for the Tencent GCloud Voice SDK interface (namespace gcloud_voice: IGCloudVoice,
// GCloudVoiceEngine and the enums); the game's own wrapper gcloud_voice/GCloudVoice.cs creates the engine.
// Plain stand-in: the engine sets up locally (SetAppInfo/Init/SetMode succeed); there is no voice service and no
// audio here, so it joins a room by name and quits the room it is in (quitting another fails), and delivers each
// join or quit completion from the next Poll, as the SDK does; mic and speaker open only in a room; levels read 0.
namespace gcloud_voice
{
    public enum GCloudVoiceErr
    {
        GCLOUD_VOICE_SUCC = 0
    }

    public enum GCloudVoiceMode
    {
        RealTime = 0
    }

    public enum GCloudVoiceRole
    {
        ANCHOR = 1,
        AUDIENCE = 2
    }

    public enum GCloudVoiceEvent
    {
    }

    public abstract class IGCloudVoice
    {
        public enum GCloudVoiceCompleteCode
        {
            JoinRoomSucc = 1,
            QuitRoomSucc = 2
        }

        public delegate void EventUpdateHandler(GCloudVoiceEvent code, string str);

        public delegate void JoinRoomCompleteHandler(GCloudVoiceCompleteCode code, string roomName, int memberID);

        public delegate void QuitRoomCompleteHandler(GCloudVoiceCompleteCode code, string roomName, int memberID);

        public abstract event EventUpdateHandler OnEvent;

        public abstract event JoinRoomCompleteHandler OnJoinRoomComplete;

        public abstract event QuitRoomCompleteHandler OnQuitRoomComplete;

        public abstract int SetAppInfo(string appID, string appKey, string openID);

        public abstract int Init();

        public abstract int SetMode(GCloudVoiceMode mode);

        public abstract int Poll();

        public abstract int JoinNationalRoom(string roomName, GCloudVoiceRole role, int msTimeout);

        public abstract int QuitRoom(string roomName, int msTimeout);

        public abstract int OpenMic();

        public abstract int CloseMic();

        public abstract int OpenSpeaker();

        public abstract int CloseSpeaker();

        public abstract int GetMicLevel(bool fadeOut);

        public abstract int GetSpeakerLevel();

        public abstract int SetSpeakerVolume(int vol);
    }

    public class GCloudVoiceEngine : IGCloudVoice
    {
        // What a call that needs the voice service answers: anything but GCLOUD_VOICE_SUCC.
        private const int NoService = -1;
        private const int Succ = (int)GCloudVoiceErr.GCLOUD_VOICE_SUCC;

        public override event EventUpdateHandler OnEvent;

        public override event JoinRoomCompleteHandler OnJoinRoomComplete;

        public override event QuitRoomCompleteHandler OnQuitRoomComplete;

        public override int SetAppInfo(string appID, string appKey, string openID) { return Succ; }

        public override int Init() { return Succ; }

        public override int SetMode(GCloudVoiceMode mode) { return Succ; }

        // the room joined (null: none), and the completions the next Poll delivers
        private string m_Room;
        private readonly System.Collections.Generic.List<System.Action> m_Completed = new System.Collections.Generic.List<System.Action>();

        public override int Poll()
        {
            System.Action[] completed = m_Completed.ToArray();
            m_Completed.Clear();
            foreach (System.Action c in completed) c();
            return Succ;
        }

        public override int JoinNationalRoom(string roomName, GCloudVoiceRole role, int msTimeout)
        {
            if (string.IsNullOrEmpty(roomName)) return NoService;
            m_Room = roomName;
            m_Completed.Add(() => { if (OnJoinRoomComplete != null) OnJoinRoomComplete(GCloudVoiceCompleteCode.JoinRoomSucc, roomName, 0); });
            return Succ;
        }

        public override int QuitRoom(string roomName, int msTimeout)
        {
            if (m_Room == null || m_Room != roomName) return NoService;
            m_Room = null;
            m_Completed.Add(() => { if (OnQuitRoomComplete != null) OnQuitRoomComplete(GCloudVoiceCompleteCode.QuitRoomSucc, roomName, 0); });
            return Succ;
        }

        public override int OpenMic() { return m_Room == null ? NoService : Succ; }

        public override int CloseMic() { return Succ; }

        public override int OpenSpeaker() { return m_Room == null ? NoService : Succ; }

        public override int CloseSpeaker() { return Succ; }

        public override int GetMicLevel(bool fadeOut) { return 0; }

        public override int GetSpeakerLevel() { return 0; }

        public override int SetSpeakerVolume(int vol) { return Succ; }
    }
}
