// The ride scene's (2) poster objects, as its scene file holds them: AdManager puts the leg's logo and the poster on
// the course's logo and flag materials, EventADController the poster on its own material. The materials and the
// default poster are the scene's art (blank here).
using UnityEngine;

namespace GameHost
{
    public static partial class Program
    {
        static void PlaceRideAds()
        {
            AdManager ads = Root("AdManager", typeof(AdManager)).GetComponent<AdManager>();
            ads.logoMaterial = new Material((Shader)null) { name = "Logo" };
            ads.flagMaterial = new Material((Shader)null) { name = "Flag" };
            ads.defaultTexture = new Texture2D(1, 1);
            EventADController eventAds = Root("EventADController", typeof(EventADController)).GetComponent<EventADController>();
            eventAds.material = new Material((Shader)null) { name = "EventAD" };
            eventAds.defaultTexture = new Texture2D(1, 1);
        }
    }
}
