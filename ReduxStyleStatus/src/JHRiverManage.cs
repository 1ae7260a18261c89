/*
 * Holds one shared, lazily created instance that maps line ids to URLs. A line counts as special
 * exactly when its id is a key in that map.
 */
using UnityEngine;
using System.Collections.Generic;

public class JHRiverManage
{
    private static JHRiverManage manager;

    public Dictionary<string, string> special_list = new Dictionary<string, string>();

    private JHRiverManage()
    {

    }

    public static JHRiverManage Instance
    {
        get
        {
            if (manager == null)
            {
                manager = new JHRiverManage();
            }
            return manager;
        }
    }

    public bool isSpecial(string line_id)
    {
        return special_list.ContainsKey(line_id);
    }

    public void Clear()
    {
        special_list.Clear();
    }

    /// <summary>
    /// Assigning by index overwrites an existing id, so the last URL stored for a line wins.
    /// </summary>
    public void SetLineSpecial(string line_id, string url)
    {
        special_list[line_id] = url;
    }
}
