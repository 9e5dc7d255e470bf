/*
 * Keeps a persistent record of wins, each keyed by an official flag plus a name, in a JSON file
 * under the app's persistent data folder. The public static calls load the whole file on each
 * call, then either query the set or add to it and write everything back. The in-memory set is not
 * serialized, so it is flattened into two index-aligned lists before saving and rebuilt from them
 * after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[System.Serializable]
public class WinInfo
{
    [SerializeField] private List<bool> wonSerializedOfficial;
    [SerializeField] private List<string> wonSerializedName;

    /// <summary>
    /// A set, so recording the same flag and name twice keeps a single entry.
    /// </summary>
    [NonSerialized] private System.Collections.Generic.HashSet<KeyValuePair<bool, string>> won;

    private WinInfo()
    {
        won = new HashSet<KeyValuePair<bool, string>>();
        wonSerializedOfficial = new List<bool>();
        wonSerializedName = new List<string>();
    }

    private void AddWin(bool isOfficial, string name)
    {
        this.won.Add(new KeyValuePair<bool, string>(isOfficial, name));
    }

    private bool GetWon(bool isOfficial, string name)
    {
        return this.won.Contains(new KeyValuePair<bool, string>(isOfficial, name));
    }

    private static string FileName()
    {
        string fileName = $"WinInfo.json";
        fileName = Path.Combine("WinInfo", fileName);
        fileName = Path.Combine(Application.persistentDataPath, fileName);
        return fileName;
    }
    private static string FileDirectory()
    {
        string dirName = "";
        dirName = Path.Combine("WinInfo", dirName);
        dirName = Path.Combine(Application.persistentDataPath, dirName);
        return dirName;
    }
    
    private void SaveWinInfo()
    {
        string fileName = FileName();
        string dirName = FileDirectory();
        if (!Directory.Exists(dirName))
        {
            Directory.CreateDirectory(dirName);
        }
        
        // Lists are rebuilt from scratch so that entries left from the load are not duplicated;
        // index i in both lists describes one win.
        this.wonSerializedOfficial = new List<bool>();
        this.wonSerializedName = new List<string>();
        foreach (KeyValuePair<bool, string> winInfo in this.won)
        {
            this.wonSerializedOfficial.Add(winInfo.Key);
            this.wonSerializedName.Add(winInfo.Value);
        }
        
        // CreateText replaces any existing file, so the JSON always holds the full current set.
        StreamWriter writer = File.CreateText(fileName);
        writer.WriteLine(JsonUtility.ToJson(this));
        writer.Close();
    }

    private static WinInfo LoadWinInfo()
    {
        string fileName = FileName();
        if (File.Exists(fileName))
        {
            StreamReader reader = File.OpenText(fileName);
            string contents = reader.ReadToEnd();
            reader.Close();
            
            WinInfo obj = JsonUtility.FromJson<WinInfo>(contents);
            // The set is not restored by JsonUtility, so it is refilled by pairing the two lists
            // index by index.
            obj.won = new HashSet<KeyValuePair<bool, string>>();
            for (int i = 0; i < obj.wonSerializedOfficial.Count; i++)
            {
                obj.won.Add(new KeyValuePair<bool, string>(obj.wonSerializedOfficial[i], obj.wonSerializedName[i]));
            }
            
            return obj;
        }
        else
        {
            // With no file yet there are no wins; nothing is written until a win is added.
            return new WinInfo();
        }
    }
    
    public static void AddWinToFile(bool isOfficial, string name)
    {
        WinInfo winInfo = LoadWinInfo();
        winInfo.AddWin(isOfficial, name);
        winInfo.SaveWinInfo();
    }

    public static bool GetWinFromFile(bool isOfficial, string name)
    {
        WinInfo winInfo = LoadWinInfo();
        // Only reads, so querying never creates the file.
        return winInfo.GetWon(isOfficial, name);
    }
}
