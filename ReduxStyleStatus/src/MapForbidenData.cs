/// <summary>
/// Plain data holder: an integer id and a bool dir, without behaviour.
/// </summary>
public class MapForbidenData
{
    public int id;
    public bool dir;
}
