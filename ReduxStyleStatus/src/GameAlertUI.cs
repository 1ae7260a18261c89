/*
 * Shows game alerts in sequence. ShowWithID caches the three panel animators, activates the object
 * and enqueues a message, and it starts the ShowMessage coroutine only when none is running. The
 * coroutine drains the queue, setting each animator's "exit" flag so only the chosen panel stays
 * in. When the queue empties, it hides everything and fires the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class GameAlertUI : MonoBehaviour {

    Queue<MessageInfo> msgQueue = new Queue<MessageInfo>();

    public Utils.Util.NoneParamFunction callback;

    public GameObject selfGo;
    public GameObject othersGo;
    public GameObject eliGo;

    public Text selfText;
    public Text othersText;
    public Text eliTopText;
    public Text eliBottomText;

    Coroutine curCoroutine;

    Animator selfAnim;
    Animator othersAnim;
    Animator eliAnim;

    /// <summary>
    /// Set by the coroutine on every pass and cleared only after it stops itself, so ShowWithID
    /// never starts a second loop while one runs.
    /// </summary>
    bool isShow = false;

    /// <summary>
    /// Messages are queued and shown one at a time, three seconds each; header text selects the
    /// elimination panel.
    /// </summary>
    public void ShowWithID(uint id, string detail,string header = "") {
        // Animators are looked up on first use, so selfGo, othersGo and eliGo must be assigned
        // before the first call.
        if (selfAnim == null)
            selfAnim = selfGo.GetComponent<Animator>();
        if (othersAnim == null)
            othersAnim = othersGo.GetComponent<Animator>();
        if (eliAnim == null)
            eliAnim = eliGo.GetComponent<Animator>();
        gameObject.SetActiveFast(true);
        MessageInfo msg = new MessageInfo();
        msg.id = id;
        msg.detail = detail;
        msg.header = header;
        msgQueue.Enqueue(msg);
        if (!isShow)
            curCoroutine = StartCoroutine(ShowMessage());
    }

    IEnumerator ShowMessage() {
        while (true) {
            isShow = true;
            if (msgQueue.Count != 0) {
                MessageInfo curInfo = msgQueue.Dequeue();
                if (curInfo.header == "") {
                    // Messages about the local user use the self panel, others use the others
                    // panel.
                    if (curInfo.id == GameController.manager.userInfo.id) {
                        selfAnim.SetBool("exit", false);
                        selfGo.SetActiveFast(true);
                        othersAnim.SetBool("exit", true);
                        eliAnim.SetBool("exit", true);
                        selfText.text = curInfo.detail;
                    } else {
                        selfAnim.SetBool("exit", true);
                        othersAnim.SetBool("exit", false);
                        othersGo.SetActiveFast(true);
                        eliAnim.SetBool("exit", true);
                        othersText.text = curInfo.detail;
                    }
                }else {
                    // The elimination panel shows the header on top and the detail below, while
                    // the other two panels are told to exit.
                    eliTopText.text = curInfo.header;
                    eliBottomText.text = curInfo.detail;
                    selfAnim.SetBool("exit", true);
                    othersAnim.SetBool("exit", true);
                    eliAnim.SetBool("exit", false);
                    eliGo.SetActiveFast(true);
                }

            } else {
                // With the queue empty it fades out, waits half a second, hides and runs the
                // callback once.
                selfAnim.SetBool("exit", true);
                othersAnim.SetBool("exit", true);
                yield return new WaitForSecondsRealtime(0.5f);
                // If a message arrived during the half-second fade, the loop resumes at once
                // instead of hiding, and continue also skips the three-second wait.
                if (msgQueue.Count != 0)
                    continue;
                gameObject.SetActiveFast(false);
                selfGo.SetActiveFast(false);
                othersGo.SetActiveFast(false);
                // This stops the loop, so a later message starts a new coroutine because isShow is
                // false.
                StopCoroutine(curCoroutine);
                isShow = false;
                if(callback!=null)
                callback();
            }
            // Each shown message stays for three seconds of unscaled time, so a zero timeScale
            // does not stall alerts.
            yield return new WaitForSecondsRealtime(3f);

        }
    }

    /// <summary>
    /// Holds one queued alert; header stays empty for ordinary messages.
    /// </summary>
    class MessageInfo {
        public uint id;
        public string detail;
        public string header;
    }
}
