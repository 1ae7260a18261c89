// The screen, mouse and keyboard of the Unity player (not Unity API): lines on standard input act on the active
// objects by their names, on the main thread at the start of the next frame.
//   click NAME       clicks the object: its Button (onClick, if interactable), Toggle (flips) or pointer-click handler
//   click NAME N     clicks the N-th (from 1) active object of that name
//   type NAME TEXT   types TEXT into its InputField (focus selects all, so TEXT replaces what was there), or picks
//                    the option TEXT of its Dropdown
//   type NAME N TEXT types TEXT into the N-th active object of that name; a number after NAME is an index only
//                    when more text follows it (type code 1234 types "1234"; type code 1 12 34 types "12 34")
//   key KEYCODE      presses and releases a key (UnityEngine.KeyCode name) for one frame
//   screen           prints the active texts and controls ([click]: another pointer-click handler) in hierarchy
//                    order, as the display shows them; a name that several active objects share is followed by
//                    the object's index (ConnectBtn 2)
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
                case "click":
                    {
                        int s2 = rest.LastIndexOf(' ');
                        int n = s2 < 0 ? 0 : Index(rest.Substring(s2 + 1));
                        Click(n > 0 ? rest.Substring(0, s2).Trim() : rest, n, w);
                        break;
                    }
                case "type":
                    {
                        int s2 = rest.IndexOf(' ');
                        string text = s2 < 0 ? "" : rest.Substring(s2 + 1);
                        int s3 = text.IndexOf(' ');
                        int n = s3 < 0 ? 0 : Index(text.Substring(0, s3));
                        Type(s2 < 0 ? rest : rest.Substring(0, s2), n, n > 0 ? text.Substring(s3 + 1) : text, w);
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
                default: w.WriteLine("unknown: " + line + " (click NAME [N], type NAME [N] TEXT, key KEYCODE, screen, quit)"); break;
            }
            string said = w.ToString();
            if (said.Length > 0) { s_Out.Write(said); s_Out.Flush(); }
            return said;
        }

        // The active objects of that name in hierarchy order; the first with something to act on is used, or with an
        // index (from 1) only the N-th of them.
        static List<GameObject> Named(string name, int index)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in InOrder()) if (go.name == name) list.Add(go);
            if (index > 0) return index <= list.Count ? list.GetRange(index - 1, 1) : new List<GameObject>();
            return list;
        }

        // A positive index, or 0.
        static int Index(string s)
        {
            int n;
            return int.TryParse(s, System.Globalization.NumberStyles.None, null, out n) && n > 0 ? n : 0;
        }

        static void Click(string name, int index, TextWriter w)
        {
            List<GameObject> found = Named(name, index);
            if (found.Count == 0) { w.WriteLine("no active object named " + name + (index > 0 ? " " + index : "")); return; }
            if (index > 0) name += " " + index;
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

        static void Type(string name, int index, string text, TextWriter w)
        {
            foreach (GameObject go in Named(name, index))
            {
                InputField f = go.GetComponent<InputField>();
                Dropdown d = go.GetComponent<Dropdown>();
                if (f == null && d == null) continue;
                if (!(f != null ? f.IsInteractable() : d.IsInteractable())) { w.WriteLine(name + " is not interactable"); return; }
                if (f != null) { f.TypeText(text); return; }
                int i = d.options.FindIndex(o => o.text == text);
                if (i < 0) w.WriteLine(name + " has no option " + text);
                else d.value = i;
                return;
            }
            w.WriteLine("no active input field or dropdown named " + name + (index > 0 ? " " + index : ""));
        }

        /// <summary>The active texts and controls in hierarchy order, one a line.</summary>
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            List<GameObject> all = new List<GameObject>(InOrder());
            Dictionary<string, int> count = new Dictionary<string, int>(), seen = new Dictionary<string, int>();
            foreach (GameObject go in all) { int c; count.TryGetValue(go.name, out c); count[go.name] = c + 1; }
            foreach (GameObject go in all)
            {
                // the index that click and type take, beside a name that several active objects share
                string name = go.name;
                if (count[name] > 1) { int c; seen.TryGetValue(name, out c); seen[name] = ++c; name += " " + c; }
                InputField f = go.GetComponent<InputField>();
                if (f != null) { sb.Append("[input] ").Append(name).Append(": \"").Append(f.contentType == InputField.ContentType.Password ? new string('*', f.text.Length) : f.text).Append("\"\n"); continue; }
                Button b = go.GetComponent<Button>();
                if (b != null && b.enabled)
                {
                    Text label = go.GetComponentInChildren<Text>();
                    sb.Append("[button] ").Append(name);
                    if (label != null && label.text.Length > 0) sb.Append(": ").Append(OneLine(label.text));
                    if (!b.IsInteractable()) sb.Append(" (disabled)");
                    sb.Append('\n');
                    continue;
                }
                Dropdown d = go.GetComponent<Dropdown>();
                if (d != null && d.enabled)
                {
                    // the chosen option, then all of them
                    sb.Append("[dropdown] ").Append(name).Append(": ").Append(d.value < d.options.Count ? d.options[d.value].text : "").Append(" (");
                    sb.Append(string.Join(" | ", d.options.ConvertAll(o => o.text))).Append(d.IsInteractable() ? ")\n" : ") (disabled)\n");
                    continue;
                }
                Toggle t = go.GetComponent<Toggle>();
                if (t != null && t.enabled) { sb.Append("[toggle] ").Append(name).Append(t.isOn ? ": on" : ": off").Append('\n'); continue; }
                if (Clickable(go))
                {
                    // another pointer-click handler (a list item), with its label
                    Text label = go.GetComponentInChildren<Text>();
                    sb.Append("[click] ").Append(name);
                    if (label != null && label.text.Length > 0) sb.Append(": ").Append(OneLine(label.text));
                    sb.Append('\n');
                    continue;
                }
                Text x = go.GetComponent<Text>();
                if (x != null && x.enabled && x.text.Length > 0 && !UnderControl(go)) sb.Append("[text] ").Append(name).Append(": ").Append(OneLine(x.text)).Append('\n');
            }
            return sb.ToString();
        }

        // A label already shown with its button or input field.
        static bool UnderControl(GameObject go)
        {
            Transform p = go.transform.parent;
            if (p == null) return false;
            Button b = p.GetComponent<Button>();
            return b != null && b.enabled && b.GetComponentInChildren<Text>() == go.GetComponent<Text>() || p.GetComponent<InputField>() != null || p.GetComponent<Dropdown>() != null
                || b == null && p.GetComponent<Toggle>() == null && Clickable(p.gameObject) && p.GetComponentInChildren<Text>() == go.GetComponent<Text>();
        }

        // A pointer-click handler that is not a Button or Toggle.
        static bool Clickable(GameObject go)
        {
            foreach (IPointerClickHandler h in go.GetComponents<IPointerClickHandler>()) if (!(h is Selectable)) return true;
            return false;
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
