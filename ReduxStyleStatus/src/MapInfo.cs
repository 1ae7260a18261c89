/*
 * Holds a map's data; name, type and description are localized, each getter looking up a key built
 * from the id while I18N.manager exists and returning the stored value otherwise.
 */
using UnityEngine;

public class MapInfo {
    public int id;
    private string _name;
    private string _type;
    private string _desc;
    public int scene;
    public Sprite icon;
    public float totalDistanceKm;
    public float elevationDistance;
    public float elecationHeight;
    public string name { 
        get {
            if (I18N.manager == null)
            {
                return _name;
            }
            // For id 7 the keys are MAP_7, MAP_7_TYPE and MAP_7_DESC.
            return I18N.manager.GetText("MAP_" + id.ToString());
        }
        set {
            // Setters only store the fallback, which is not read while localization is active.
            _name = value;
        }
    }
    public string type {
        get {
            if (I18N.manager == null) {
                return _type;
            }
            return I18N.manager.GetText("MAP_" + id.ToString() + "_TYPE");
        }

        set {
            _type = value;
        }
    }
    public string desc {
        get {
            if (I18N.manager == null) {
                return _desc;
            }
            return I18N.manager.GetText("MAP_" + id.ToString() + "_DESC");
        }

        set {
            _desc = value;
        }
    }
}
