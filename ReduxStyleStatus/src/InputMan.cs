/*
 * Queues key codes from InvokeInput and, in FetchInput, runs the callback registered for the
 * oldest one; since GameController calls FetchInput once at each frame's end, queued keys drain
 * one per frame. Unregistered keys are dropped, and re-registering a key replaces its callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

public class InputMan
{
    readonly Queue InputQueue = new Queue();
    readonly Dictionary<KeyCode, Util.NoneParamFunction> dict = new Dictionary<KeyCode, Util.NoneParamFunction>();
    public void FetchInput()
    {
        if (InputQueue.Count != 0)
        {
            KeyCode code = (KeyCode)InputQueue.Dequeue();
            if (dict.ContainsKey(code))
            {
                dict[code]();
            }
        }
    }

    public void RegisterInput(KeyCode key, Util.NoneParamFunction callback)
    {
        dict[key] = callback;
    }

    public void InvokeInput(KeyCode key)
    {
        InputQueue.Enqueue(key);
    }
}
