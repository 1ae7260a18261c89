/*
 * Answers Unity's late-binding sprite atlas requests while the component is enabled. The
 * LegacyAvatar atlas comes from Resources under Res, and any other tag comes from the accessory
 * asset bundle.
 */
using UnityEngine;
using UnityEngine.U2D;
using LitJson;

public class AtalasMan : MonoBehaviour
{
    private void OnEnable()
    {
      SpriteAtlasManager.atlasRequested += RequestAtlas;
    }

    private void OnDisable()
    {
        SpriteAtlasManager.atlasRequested -= RequestAtlas;
    }
    void RequestAtlas(string tag, System.Action<SpriteAtlas> callback)
    {
        if (tag == "LegacyAvatar")
        {
            var sa = Resources.Load<SpriteAtlas>("Res/" + tag);
            callback(sa);
        }
        else
        {
            // If the equip bundle is not loaded, the callback is not called for that tag.
            if (ResourceLoader.equip != null)
            {
                var sa = ResourceLoader.equip.LoadAsset<SpriteAtlas>("Assets/_AB/Accessory/" + tag + ".spriteatlas");
                Debug.Log(sa);
                callback(sa);
            }
        }
    }
}
