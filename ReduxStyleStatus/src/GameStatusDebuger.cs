/*
 * Hooks the first Button found on this object or its children so that each click reads the shared
 * status from the GameStatusManager singleton and writes a pair of banner lines to the log.
 */
using ReduxStyleStatus;
using UnityEngine;
using UnityEngine.UI;

public class GameStatusDebuger : MonoBehaviour {
    void Start() {
        GetComponentInChildren<Button>().onClick.AddListener(
            () => {
                var status = GameStatusManager.Inst().status;
                Debug.Log("=====================Game Status========================");
                Debug.Log("=====================Game Status END====================");
            }
        );
    }
}
