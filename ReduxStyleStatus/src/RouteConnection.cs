/// <summary>
/// One link to a target route and the direction it is entered in, serializable so Unity can store
/// it.
/// </summary>
[System.Serializable]
public class RouteConnection {

    public CatmullRomSpline toRoute; //目标连接线路
    public bool toRouteDirection; //目标连接线路方向
    public RouteConnectionDirTag directionTag;
}
