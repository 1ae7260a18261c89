// The screen, mouse and keyboard of the Unity player (not Unity API): lines on standard input act on the active
// objects by their names, on the main thread at the start of the next frame.
//   click NAME       clicks the object: its Button (onClick, if interactable), Toggle (flips) or pointer-click handler
//   type NAME TEXT   types TEXT into its InputField (focus selects all, so TEXT replaces what was there)
//   key KEYCODE      presses and releases a key (UnityEngine.KeyCode name) for one frame
//   screen           prints the active texts and controls in hierarchy order, as the display shows them
//   quit             Application.Quit
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityStandIn
{
    public static class ConsoleInput
    {
        static TextWriter s_Out = System.Console.Out;

        /// <summary>Reads lines from input on a background thread and carries each out on the main thread.</summary>
        public static void Start(TextReader input, TextWriter output)
        {
            s_Out = output ?? System.Console.Out;
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    string l = line;
                    Player.Post(() => Execute(l));
                }
            });
            reader.IsBackground = true;
            reader.Name = "stdin";
            reader.Start();
        }

        /// <summary>Carries out one input line (on the main thread) and returns what it printed.</summary>
        public static string Execute(string line)
        {
            StringWriter w = new StringWriter();
            line = (line ?? "").Trim();
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp);
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (cmd.ToLowerInvariant())
            {
                case "": break;
                case "click": Click(rest, w); break;
                case "type":
                    {
                        int s2 = rest.IndexOf(' ');
                        Type(s2 < 0 ? rest : rest.Substring(0, s2), s2 < 0 ? "" : rest.Substring(s2 + 1), w);
                        break;
                    }
                case "key":
                    {
                        KeyCode k;
                        if (Enum.TryParse(rest, true, out k)) Player.PressKey(k);
                        else w.WriteLine("no key " + rest);
                        break;
                    }
                case "screen": w.Write(Screen()); break;
                case "quit": Application.Quit(); break;
                default: w.WriteLine("unknown: " + line + " (click NAME, type NAME TEXT, key KEYCODE, screen, quit)"); break;
            }
            string said = w.ToString();
            if (said.Length > 0) { s_Out.Write(said); s_Out.Flush(); }
            return said;
        }

        // The active objects of that name in hierarchy order; the first with something to act on is used.
        static List<GameObject> Named(string name)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in InOrder()) if (go.name == name) list.Add(go);
            return list;
        }

        static void Click(string name, TextWriter w)
        {
            List<GameObject> found = Named(name);
            if (found.Count == 0) { w.WriteLine("no active object named " + name); return; }
            foreach (GameObject go in found)
            {
                Button b = go.GetComponent<Button>();
                if (b != null && b.enabled)
                {
                    if (!b.IsInteractable()) { w.WriteLine(name + " is not interactable"); return; }
                    b.onClick.Invoke();
                    return;
                }
                Toggle t = go.GetComponent<Toggle>();
                if (t != null && t.enabled)
                {
                    if (!t.IsInteractable()) { w.WriteLine(name + " is not interactable"); return; }
                    t.isOn = !t.isOn;
                    return;
                }
                IPointerClickHandler[] handlers = go.GetComponents<IPointerClickHandler>();
                if (handlers.Length > 0)
                {
                    PointerEventData data = new PointerEventData(EventSystem.current);
                    foreach (IPointerClickHandler h in handlers) h.OnPointerClick(data);
                    return;
                }
            }
            w.WriteLine(name + " has nothing to click");
        }

        static void Type(string name, string text, TextWriter w)
        {
            foreach (GameObject go in Named(name))
            {
                InputField f = go.GetComponent<InputField>();
                if (f == null) continue;
                if (!f.IsInteractable()) { w.WriteLine(name + " is not interactable"); return; }
                f.TypeText(text);
                return;
            }
            w.WriteLine("no active input field named " + name);
        }

        /// <summary>The active texts and controls in hierarchy order, one a line.</summary>
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            foreach (GameObject go in InOrder())
            {
                InputField f = go.GetComponent<InputField>();
                if (f != null) { sb.Append("[input] ").Append(go.name).Append(": \"").Append(f.contentType == InputField.ContentType.Password ? new string('*', f.text.Length) : f.text).Append("\"\n"); continue; }
                Button b = go.GetComponent<Button>();
                if (b != null && b.enabled)
                {
                    Text label = go.GetComponentInChildren<Text>();
                    sb.Append("[button] ").Append(go.name);
                    if (label != null && label.text.Length > 0) sb.Append(": ").Append(OneLine(label.text));
                    if (!b.IsInteractable()) sb.Append(" (disabled)");
                    sb.Append('\n');
                    continue;
                }
                Toggle t = go.GetComponent<Toggle>();
                if (t != null && t.enabled) { sb.Append("[toggle] ").Append(go.name).Append(t.isOn ? ": on" : ": off").Append('\n'); continue; }
                Text x = go.GetComponent<Text>();
                if (x != null && x.enabled && x.text.Length > 0 && !UnderControl(go)) sb.Append("[text] ").Append(go.name).Append(": ").Append(OneLine(x.text)).Append('\n');
            }
            return sb.ToString();
        }

        // A label already shown with its button or input field.
        static bool UnderControl(GameObject go)
        {
            Transform p = go.transform.parent;
            if (p == null) return false;
            Button b = p.GetComponent<Button>();
            return b != null && b.enabled && b.GetComponentInChildren<Text>() == go.GetComponent<Text>() || p.GetComponent<InputField>() != null;
        }

        static string OneLine(string s) { return s.Replace("\r", "").Replace("\n", " / "); }

        // Active objects, depth first from the roots in creation order (the persistent ones are roots too).
        static IEnumerable<GameObject> InOrder()
        {
            List<GameObject> roots = new List<GameObject>();
            foreach (GameObject go in Player.ActiveGameObjects()) if (go.transform.parent == null) roots.Add(go);
            Stack<Transform> stack = new Stack<Transform>();
            foreach (GameObject r in roots)
            {
                stack.Push(r.transform);
                while (stack.Count > 0)
                {
                    Transform t = stack.Pop();
                    if (!t.gameObject.activeInHierarchy) continue;
                    yield return t.gameObject;
                    for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
                }
            }
        }
    }
}
