/// <summary>
/// One service chat message; a replayer of -1 marks the user's own message.
/// </summary>
public class ServiceMessageInfo {
    public uint uid;
    public string nickName;
    public string content;
    public int replayer = -1;
    public long timeStamp;
}
