/*
 * Serializable key and Renderer pair, so lists of them can be edited in the inspector.
 */
using System;
using UnityEngine;

#region Extra Class

[System.Serializable]
class _DicItemRender
{
    public string key;
    public Renderer value;
}

#endregion
