/*
 * Holds the server base URL as a singleton that persists across scene loads. The first instance
 * replaces the default URL with the ServerUrl value from the JSON file config.txt in the streaming
 * assets folder. Any later copy destroys its own GameObject.
 */
using UnityEngine;
using System.IO;
using Newtonsoft.Json;

[System.Serializable]
public class Config : MonoBehaviour
{
    public string ServerUrl = "http://localhost:3000";
    
    public class Data
    {
        public string ServerUrl { get; set; }
    }


    public static Config instance;

    void Awake()
    {
        if (instance == null)
        {
            // If the file is missing or the JSON is malformed, this throws before instance is
            // assigned, and Config.instance stays null.
            string jsonString = File.ReadAllText(Application.streamingAssetsPath + "/config.txt");
            var deserialized = JsonConvert.DeserializeObject<Data>(jsonString);
            ServerUrl = deserialized.ServerUrl;
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }
}
