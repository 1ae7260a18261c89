/// <summary>
/// Plain data holder: two id and dir pairs, the second under _next.
/// </summary>
public class MapRouteData
{
    public int id;
    public bool dir;
    public int id_next;
    public bool dir_next;
}
