/*
 * Tints a sprite from a four-entry colour table chosen by an icon type, and stores the bike the
 * icon represents.
 */
using UnityEngine;

public class CombatPlayerIcon : MonoBehaviour
{
    public SpriteRenderer render;
    public SpriteRenderer selfBg;

    public Color normalColor;
    public Color selfColor;

    public MBike targetBike;


    public Color[] colors;


    public void SetTarget(MBike target)
    {
        targetBike = target;

        
    }

    public void ChangeImageColor(int type)
    {
        // Clamping keeps the index in the table's range, so 7 becomes 3 and -1 becomes 0; colors
        // still needs at least four entries.
        type = Mathf.Clamp(type, 0, 3);

        render.color = colors[type]; // 0 - General Default, 1 - self, 2 - MultiMode Team1, 3 - MultiMode Team 2
    }
}
