/// <summary>
/// Message codes used as dispatcher keys. Values must stay unique, because a duplicate code would
/// make one registered handler replace the other.
/// </summary>
public class Message
{
	public const int MSG_CONNECTION_CLOSED = 0;
	public const int MSG_HEARTBEAT = 1;

	public const int MSG_RIDING_INFO_SYNC = 0x0101; // 手机 UDP

	public const int MSG_RIDING_TURN_AROUND = 1003;

	public const int MSG_MAP_BIKE_ICONS = 0x0104; //地图上的摩托车位置
	public const int MSG_NEAR_BY_PLAYER = 0x0108; //附近玩家信息

	public const int MSG_REQUEST_PROFILE = 0x0109; //对手资料									

	public const int MSG_LOGIN = 0x1001;
									                
	public const int MSG_SYNC_TIME = 1001;
	public const int MSG_CONNECT_ENET = 0x1007;

	public const int MSG_MATCH_ACHIEVEMENT = 0x1203; // 玩家比赛成绩
	public const int MSG_PUSH_POPUP = 0x1400; // 弹窗推送
	public const int MSG_VOICE_PERMISSION = 1002; // 对讲机权限	
	public const int MSG_PUBLISH_TUTORIAL_STATUS = 0x2020; // the old ride protocol: tutorial step

	// The old ride protocol's lobby requests (NetworkController, a JSON body each). The tree gives
	// no numbers for them; these were chosen here.
	public const int MSG_SEND_CIRCLE_ROOM_JOIN = 0x2001;
	public const int MSG_SEND_CIRCLE_ROOM_CHANGE_INFO = 0x2002;
	public const int MSG_SEND_CIRCLE_ROOM_CHAT = 0x2003;
	public const int MSG_SEND_CIRCLE_ROOM_START = 0x2004;
	public const int MSG_SEND_CIRCLE_ROOM_DISOLVE = 0x2005;
	public const int MSG_SEND_CIRCLE_ROOM_LEAVE = 0x2006;
	public const int MSG_SEND_CIRCLE_ROOM_REMOVE_PLAYER = 0x2007;
	public const int MSG_SEND_CIRCLE_MATCH_ROOM_LIST = 0x2008;
	public const int MSG_SEND_CREATE_CIRCLE_ROOM = 0x2009;
	public const int MSG_SEND_CREATE_TEAM_MATCH = 0x200A;
	public const int MSG_SEND_LIST_ROOM_REQ = 0x200B;
	public const int MSG_SEND_OBSERVE_ROOM_REQ = 0x200C;
	public const int MSG_SEND_START_MATCH = 0x200D;
	public const int MSG_SEND_EXIT_MATCH = 0x200E;
	public const int MSG_SEND_TEAM_START_FREE_RIDING = 0x200F;
	public const int MSG_SEND_TEAM_START_RACING = 0x2010;
	public const int MSG_SEND_TEAM_START_WORKOUT = 0x2011;
	public const int MSG_PUBLISH_ACHIEVENMENT_CHANGE = 0x2012;
	public const int MSG_PUBLISH_TUTORIAL_VALUE = 0x2013;

	// the old ride protocol, in the ride (numbers chosen here; 0x2028-0x203F)
	public const int MSG_SEND_STAGE_EVENT = 0x2028;
	public const int MSG_SEND_HORN_MSG = 0x2029;
	public const int MSG_SEND_NORMAL_PLAYER_MSG = 0x202A;
	public const int MSG_SEND_LEADER_END = 0x202B;
	public const int MSG_SEND_CIRCLE_MATCH_PLAYER_INFO = 0x202C;
	public const int MSG_SEND_CIRCLE_MATCH_FINISH_LOOP_MSG = 0x202D;
	public const int MSG_SEND_CREATE_ROOM_REQ = 0x202E;

	/// <summary>
	/// The names the ride-server code of NetworkController uses for the codes above. Authentication
	/// sends a {"token"} body and gets a {"statusCode"} reply, both under MSG_CONNECT_ENET.
	/// </summary>
	public enum Type
	{
		MSG_CONNECTION_OUT = MSG_CONNECTION_CLOSED,
		MSG_RIDING_STATE_NOTIFICATION = MSG_RIDING_INFO_SYNC,
		MSG_TURNAROUND_NOTIFICATION = MSG_RIDING_TURN_AROUND,
		MSG_MAP_USER_POSITION_NOTIFICATION = MSG_MAP_BIKE_ICONS,
		MSG_USER_POSITIONS_NOTIFICATION = MSG_NEAR_BY_PLAYER,
		MSG_USER_PROFILE_NOTIFICATION = MSG_REQUEST_PROFILE,
		MSG_TIMESYNC_REQUEST = MSG_SYNC_TIME,
		MSG_AUTH_REQUEST = MSG_CONNECT_ENET,
		MSG_AUTH_RESPONSE = MSG_CONNECT_ENET,
		MSG_MATCH_LIMIT = MSG_MATCH_ACHIEVEMENT,
		MSG_POPUP_NOTIFICATION = MSG_PUSH_POPUP,
		MSG_VOICE_NOTIFICATION = MSG_VOICE_PERMISSION,
	}

}
