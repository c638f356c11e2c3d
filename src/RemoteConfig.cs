/*
 * Fetches a JSON config once, from Start, with a GET request. It reports the result through
 * OnConfigLoaded, or through OnErrorLoaded with the request's error or the parser's message. The
 * first instance is kept across scenes, and any later copy destroys itself in Awake.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Downloads the JSON config from its address at start. One instance is kept across scenes.
/// </summary>
public class RemoteConfig : MonoBehaviour
{
    public delegate void MethodOnConfigLoaded(JSONObject config);
    public delegate void MethodOnErrorLoaded(string error);

    public event MethodOnConfigLoaded OnConfigLoaded;
    public event MethodOnErrorLoaded OnErrorLoaded;

    public static RemoteConfig instance;

    [Tooltip("URL of the config on the server")]
    public string configUrl = string.Empty;
    public JSONObject config;

    void Awake()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        StartCoroutine(LoadConfig());
    }

    IEnumerator LoadConfig()
    {
        Debug.Log("RemoteConfig.LoadConfig " + configUrl);
        UnityWebRequest request = UnityWebRequest.Get(configUrl);
        yield return request.SendWebRequest();

        string error = request.error;
        // A network or HTTP error skips parsing and keeps request.error as the message.
        if (!request.isNetworkError && !request.isHttpError)
        {
            try
            {
                config = new JSONObject(request.downloadHandler.text);
            }
            catch (System.Exception e)
            {
                error = e.Message;
            }
        }
        // Success is judged by config being set: a parse that throws leaves it null and sends the
        // exception's message instead. A listener that subscribes after this point hears neither
        // event.
        if (config != null)
        {
            if (OnConfigLoaded != null)
            {
                OnConfigLoaded(config);
            }
        }
        else if (OnErrorLoaded != null)
        {
            OnErrorLoaded(error);
        }
        request.Dispose();
    }
}
