using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The game's options, kept in PlayerPrefs; callers bind a callback to a key to hear of its changes.
/// </summary>
public class OptionsManager : MonoBehaviour {

    private static readonly Dictionary<string, float> defaults = new Dictionary<string, float> {
        { "Volume", 1f }, { "Music", 1f }, { "SFX", 1f },
        { "MinAcceleration", 1f }, { "MaxAcceleration", 3f }, { "MoveDeadZone", 5f }
    };

    private static readonly Dictionary<string, Action> bindings = new Dictionary<string, Action>();

    public static float GetFloatKey(string key) {
        float value;
        defaults.TryGetValue(key, out value);
        return PlayerPrefs.GetFloat(key, value);
    }

    public static void BindFunction(string key, Action callback) {
        Action bound;
        bindings.TryGetValue(key, out bound);
        bindings[key] = bound + callback;
    }
}
