// The old version's classes in the places that built scenes have for them. The old home ("GameIndex"),
// the old race scene and the old map scenes have no place in this program, so their screens are hosted nowhere.
using UnityEngine;
using UnityEngine.UI;

namespace GameHost
{
    public static partial class Program
    {
        // the login's input checks (LoginStatus.errorMsg) show in the error dialog on the login canvas; the dialog
        // holds its text and close button and starts hidden
        static void PlaceErrorHandler(GameObject canvas)
        {
            ErrorHandlerComponent handler = Child(canvas, "ErrorHandler", typeof(ErrorHandlerComponent)).GetComponent<ErrorHandlerComponent>();
            handler.errorDialog = Child(handler.gameObject, "errorDialog");
            handler.errorContent = Child(handler.errorDialog, "errorContent", typeof(Text)).GetComponent<Text>();
            handler.errorCloseBtn = Child(handler.errorDialog, "errorCloseBtn", typeof(Image), typeof(Button)).GetComponent<Button>();
            handler.errorDialog.SetActive(false);
        }
    }
}
