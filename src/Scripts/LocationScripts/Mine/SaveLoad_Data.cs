using System;
using System.Text;
using UnityEngine;

// Saves an object as text without commas (Base64 of its JsonUtility JSON): the server joins rivals' data with ','.
public static class SaveLoad_Data<T>
{
    public static string Save(T data)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonUtility.ToJson(data)));
    }

    public static T Load(string text)
    {
        if (string.IsNullOrEmpty(text))
            return default(T);
        return JsonUtility.FromJson<T>(Encoding.UTF8.GetString(Convert.FromBase64String(text)));
    }
}
