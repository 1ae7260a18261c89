/// <summary>
/// A station of the traditional (speed level) bike; its name is an I18N key.
/// </summary>
public class TraditionalStation
{
    public string nameKey;
    // the category (make) the station is listed under, and the advised speed level (0: none)
    public string _catName;
    public int level;
}
