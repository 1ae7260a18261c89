/*
 * Serializable settings: level, language and power indices defaulting to -1, plus audio volumes;
 * OptionalField lets older data lacking uiAudioVolumn deserialize.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[Serializable]
public class EnvironmentConfigData
{
    public int currentLevel;
    public int langIdx = -1;
    public int powerIdx = -1;
    public float audioVolume = 1.0f;
    [OptionalField]
    public float uiAudioVolumn = 0.8f;
}
