/*
 * Empty internal class with no members and no behaviour.
 */
namespace DordeFen.Script
{
    class Model
    {
    }
}
