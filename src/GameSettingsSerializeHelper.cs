/*
 * Reads and writes settings objects as pretty-printed JSON files in a GameSettings folder one
 * level above Application.dataPath, with names given without extension and ".json" added.
 * ReadSettings and WriteSettings bind this to GameSettings.Instance and the Default file.
 * ReadSingle overwrites only the fields the file contains and returns a hash of its text, or -1
 * when the file is absent.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Solvanix.Util.Extension;

using Debug = UnityEngine.Debug;

[Serializable]
public class GameSettingsSerializeHelper : SingletonMonoBehaviourOnDemand<GameSettingsSerializeHelper>
{
    public static void WriteSettings()
    {
        string dataPath = Application.dataPath;
        string baseDirectory = Path.Combine(dataPath, "../");
        string folderPath = Path.Combine(baseDirectory, "GameSettings");
        // Overwrite is true, so an existing Default.json is replaced with the current in-memory
        // values.
        Instance.WriteSingle(GameSettings.DefaultGameSettingsFile, folderPath, GameSettings.Instance, true);
    }

    public void ReadSettings()
    {
        Instance.ReadSingle<GameSettings>(GameSettings.DefaultGameSettingsFile, GameSettings.Instance);
    }

    // Write it
    public void WriteSingle(string filenameNoExt, string folderPath, object output, bool overwrite)
    {
        string json = JsonUtility.ToJson(output, true);

        // Path.ChangeExtension("Default", "json") yields "Default.json".
        string jsonFile = Path.Combine(folderPath, Path.ChangeExtension(filenameNoExt, "json"));
        bool fileExists = File.Exists(jsonFile);

        // With overwrite false, an existing file is left untouched and nothing is logged.
        if (fileExists && !overwrite)
            return;

        Debug.Log("WriteAllText: " + jsonFile + ", " + json);
        File.WriteAllText(jsonFile, json);
    }

    public int ReadSingle<T>(string filenameNoExt, object output)
    {
        Debug.LogFormat("GameSettings.ReadSingle(): reading settings...");

        string dataPath = Application.dataPath;        

        string ext = "json";
        string file = Path.ChangeExtension(filenameNoExt, ext);

        Process process = Process.GetCurrentProcess();
        String filename = process.MainModule.FileName;
        string baseDirectory = Path.Combine(dataPath, "../");
        string folderPath = Path.Combine(baseDirectory, "GameSettings");
        string jsonFile = Path.Combine(folderPath, file);

        if (!File.Exists(jsonFile))
        {
            Debug.LogFormat("Settings not found: '{0}.{1}'", jsonFile, ext);
            return -1;
        }

        string json = File.ReadAllText(jsonFile);
        Debug.LogFormat("Loaded settings: '{0}.{1}'", filenameNoExt, ext);
        // Fields absent from the JSON keep their current values in output.
        JsonUtility.FromJsonOverwrite(json, output);

        // The same text gives the same hash in every start (string.GetHashCode differs per process).
        int hashcode = 0;
        foreach (char c in json)
        {
            // Int arithmetic wraps in the default unchecked context for long files; for "ab" the
            // hash is 97, then 97*31+98 = 3105.
            hashcode = hashcode * 31 + c;
        }
        return hashcode;
    }
}
