// Stand-in for UnityThreadHelper of the Unity Thread Helper library (global namespace): the component
// that owns the main-thread Dispatcher, and the factory of helper threads. Working replacement (see Core.cs).
using System;
using UnityEngine;
using UnityThreading;

public class UnityThreadHelper : MonoBehaviour
{
    private static UnityThreadHelper instance;
    private static readonly Dispatcher dispatcher = new Dispatcher();

    // The helper's component, made on first use on a GameObject of its own (call it on the main thread).
    public static UnityThreadHelper Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new GameObject("[UnityThreadHelper]").AddComponent<UnityThreadHelper>();
            }
            return instance;
        }
    }

    public static Dispatcher Dispatcher
    {
        get { return dispatcher; }
    }

    public static ActionThread CreateThread(Action action)
    {
        return new ActionThread(thread => action(), true);
    }

    public static ActionThread CreateThread(Action<ActionThread> action, bool autoStartThread = true)
    {
        return new ActionThread(action, autoStartThread);
    }
}
