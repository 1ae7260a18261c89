// Scene 0's part of the old settings menu: the objects and the scene data (blank art) that the code shows live there.
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        // the form for an unlisted speed sensor, on GameController's alert canvas (GameController shows and hides it);
        // its buttons call the handlers the scene file names
        static void PlaceSpeedDevicePop(GameObject alerts, GameController gc)
        {
            GameObject go = Child(alerts, "SpeedDivecePop", typeof(SpeedDivecePop));
            go.SetActive(false);
            SpeedDivecePop pop = go.GetComponent<SpeedDivecePop>();
            pop.brandInput = Child(go, "brandInput", typeof(Image), typeof(InputField)).GetComponent<InputField>();
            pop.modelInput = Child(go, "modelInput", typeof(Image), typeof(InputField)).GetComponent<InputField>();
            pop.submitButton = Child(go, "submitButton", typeof(Image), typeof(Button)).GetComponent<Button>();
            pop.submitButton.onClick.AddListener(pop.SubmitButtonOnClick);
            Child(go, "closeButton", typeof(Image), typeof(Button)).GetComponent<Button>().onClick.AddListener(pop.HideButtonOnClick);
            gc.speedDevicePop = pop;
        }

        // the settings menu and the tutorial overlay: written in LoginSettingsMenu.cs, which comes into the build with
        // TabPageCtrl and TutorialControl
        static partial void PlaceLoginSettingsMenu(GameObject window, GameObject prefabs);
        static partial void PlaceTutorial();
    }
}
