// Stand-in for the Tencent GCloud Voice SDK interface (namespace gcloud_voice: IGCloudVoice,
// GCloudVoiceEngine and the enums); the game's own wrapper gcloud_voice/GCloudVoice.cs creates the engine.
// Plain stand-in: the engine sets up locally (SetAppInfo/Init/SetMode succeed), but no voice service can
// be reached here, so joining or quitting a room fails at once, no event is ever raised, levels read 0.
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

        public override int Poll() { return Succ; }

        public override int JoinNationalRoom(string roomName, GCloudVoiceRole role, int msTimeout) { return NoService; }

        public override int QuitRoom(string roomName, int msTimeout) { return NoService; }

        public override int OpenMic() { return NoService; }

        public override int CloseMic() { return Succ; }

        public override int OpenSpeaker() { return NoService; }

        public override int CloseSpeaker() { return Succ; }

        public override int GetMicLevel(bool fadeOut) { return 0; }

        public override int GetSpeakerLevel() { return 0; }

        public override int SetSpeakerVolume(int vol) { return Succ; }
    }
}
