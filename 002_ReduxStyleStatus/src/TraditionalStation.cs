/// <summary>
/// A station of the traditional (speed level) bike; its name is an I18N key.
/// </summary>
public class TraditionalStation
{
    public string nameKey;
}
