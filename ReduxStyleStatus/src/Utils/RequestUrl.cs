namespace Utils
{
    /// <summary>
    /// Paths of the game server's HTTP API. Callers put NetworkController.HttpReqUrl in front and
    /// append an id where the path ends with '/'.
    /// </summary>
    public static class RequestUrl
    {
        // POST {account, password(md5)} -> {userinfo, token, refresh_token}
        public const string loginUrl = "/api/v2/match/login";
        // POST {avatar}
        public const string changeAvatarUrl = "/api/v2/match/user/avatar";
        // POST {height, weight, birth, MHR, LTHR, mhr_mode, FTP}
        public const string updateProfileUrl = "/api/v2/match/user/profile";
        // POST {type, eid, visible}
        public const string applyEquipUrl = "/api/v2/match/equipment/use";
        // POST {type, map, lid, direction, rid} -> {room, position}
        public const string enterRoomUrl = "/api/v2/match/room/enter";
        // + eid; GET the ranks of a match event, POST the rider's result -> {ranks}
        public const string matchFinishUrl = "/api/v2/match/event/rank/";
        // GET the questionnaire; POST the answers -> estimated power
        public const string getQuestionUrl = "/api/v2/match/question";
        public const string getQuestionScoreUrl = "/api/v2/match/question/score";
        // + class id -> the workouts of a class
        public const string getWorkoutDetailUrl = "/api/v2/match/workout/class/";
        // + workout id -> one riding workout with its steps
        public const string getRidingWorkoutStepUrl = "/api/v2/match/workout/";
        // + music workout id -> one music workout with its steps
        public const string getMusicWorkoutStepUrl = "/api/v2/match/workout/music/";
    }
}
