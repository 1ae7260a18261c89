// The home scene's pages (scene 1): what their scripts read from the scene file besides the blank references the
// wiring supplies (art is blank): the rider models, the preview camera, the pages' components, sprite lists and
// templates, and the panels that start hidden.
using System;
using UnityEngine;
using UnityStandIn;

namespace GameHost
{
    public static partial class Program
    {
        // the rider model shown on the home (PlayerControl.normalBikeArr, indexed by the rider's sex: 0 female, 1 male),
        // the preview camera that orbits it (SceneUI.indexCameraParent) and the equipment page's purchase-done panel
        static void PlaceHome(GameObject index)
        {
            // the rider stands first in the scene, so its model is chosen before the home's first events refresh shows it
            PlayerControl control = UnityEngine.Object.FindObjectOfType<PlayerControl>();
            control.transform.SetAsFirstSibling();
            control.normalBikeArr = new[] { RiderModel(control.gameObject, "FemaleRider"), RiderModel(control.gameObject, "MaleRider") };
            SceneUI sceneUI = Root("SceneUI", typeof(SceneUI)).GetComponent<SceneUI>();
            sceneUI.indexCameraParent = Child(sceneUI.gameObject, "IndexCameraParent", typeof(PlayerCamera));
            Child(sceneUI.indexCameraParent, "IndexCamera", typeof(Camera));
            sceneUI.playerRootObj = control.gameObject;
            EquipmentUI equip = Child(index, "equipUI", typeof(EquipmentUI)).GetComponent<EquipmentUI>();
            equip.equipBuyFinishUi = Child(equip.gameObject, "equipBuyFinishUi", typeof(EquipBuyFinishUI)).GetComponent<EquipBuyFinishUI>();
            equip.equipBuyFinishUi.gameObject.SetActive(false);
        }

        // a rider as the ride's bike prefab is built, shown only (its ride scripts off) and hidden until the home shows it:
        // the bike's four gear slots, the normal model and the dress model's place
        static MBikeStyle RiderModel(GameObject parent, string name)
        {
            GameObject rider = Child(parent, name, typeof(FixRouteControl), typeof(MBike), typeof(MBikeStyle));
            rider.SetActive(false);
            rider.GetComponent<FixRouteControl>().enabled = false;
            rider.GetComponent<MBike>().enabled = false;
            MBikeStyle style = rider.GetComponent<MBikeStyle>();
            style.selfBike = rider.GetComponent<MBike>();
            style.selfBikeCtrl = rider.GetComponent<FixRouteControl>();
            style.normalBikeModel = Child(rider, "normalBikeModel", typeof(Animator));
            style.currentBike = Child(style.normalBikeModel, "bike", typeof(BikePlaceHolder)).GetComponent<BikePlaceHolder>();
            foreach (string slot in new[] { "bicycle", "helmet", "glasses", "jerseys" })
                style.currentBike.gameObject.AddComponent<AccessoryChanger>().type = slot;
            return style;
        }
    }
}
