/*
 * Start subscribes to the root reducer's current status, passing it twice to WatchForStatus.
 * Update returns early unless the component is marked dirty.
 */
using UnityEngine;
using UnityEngine.UI;
using ReduxStyleStatus;

public class TestBtn : UIComponent {

    public Button btn;
    public Button btn2;

    void Start() {
        var rootReducer = GameStatusManager.Inst().GetReducer<RootReducer>();

        WatchForStatus(rootReducer.GetCurrentStatus(), rootReducer.GetCurrentStatus());
    }

    void Update() {
        if (!isDirty) {
            return;
        }
    }
}
