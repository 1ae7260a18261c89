/*
 * Holds the sprites, textures and title color that one competition's UI is drawn with, all set in
 * the inspector.
 */
using System.Collections.Generic;
using UnityEngine;

public class CompetionRes : MonoBehaviour
{
    public Sprite surfaceSp;
    public Sprite medalSp;
    public Texture detailSp;
    public Sprite titleSp;
    public Sprite rewardSurfaceSp;
    public List<Sprite> routeSps;
    public List<Sprite> rewardSps;
    public Color titleColor;
    public Texture logoTexture;
    public Sprite loadingSprite;


}
