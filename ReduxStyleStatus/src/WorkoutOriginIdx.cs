/// <summary>
/// Where a workout was picked from in the menus, so the menu can be reopened at the same place
/// after the ride.
/// </summary>
public struct WorkoutOriginIdx
{
    public bool isMyTeamWork;
    public int catIdx;
    public long preWorkOutId;
    public int listIdx;
    public string workoutId;
}
