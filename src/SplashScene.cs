/*
 * Splash scene that applies saved screen and audio settings, subscribes to remote config and audio
 * manager events, and fades to nextScene after a fixed 2.5 s delay. A loaded config can set the
 * API url, start the archive check, and switch the next scene to GDPR. The fade uses whatever
 * nextScene holds when the delay ends, so config that arrives later does not change where the app
 * goes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SplashScene : MonoBehaviour
{
    private const float START_DELAY = 2.5f;

    [SerializeField]
    public List<Sound> sounds;

    public RemoteConfig remoteConfig;
    public RemoteAPI remoteApi;
    public AudioManager audioManager;

    string nextScene;

    string NEXT_SCENE = "Main";
    string GDPR_SCENE = "GDPR";

    // Use this for initialization
    void Start()
    {
        nextScene = NEXT_SCENE;

        // ScreenSwitch defaults to 1, which keeps the screen awake.
        Screen.sleepTimeout = PlayerPrefs.GetInt("ScreenSwitch", 1) == 1 ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;

        // WinSwitch is set to 0 only when it was never stored, so an existing choice is kept.
        if (PlayerPrefs.GetInt("WinSwitch", -1) < 0)
        {
            PlayerPrefs.SetInt("WinSwitch", 0);
        }

        remoteConfig.OnConfigLoaded += OnConfigLoaded;
        remoteConfig.OnErrorLoaded += OnErrorLoaded;
        audioManager.OnStarted += OnStartAudioManager;
        audioManager.SfxSwitch(PlayerPrefs.GetInt("SoundSwitch", 1) == 1);
        audioManager.MusicSwitch(PlayerPrefs.GetInt("MusicSwitch", 1) == 1);

        StartCoroutine(WaitASec(START_DELAY));
    }

    IEnumerator WaitASec(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Initiate.Fade(nextScene, Color.black, 10.0f);
    }

    private void OnConfigLoaded(JSONObject config)
    {
        Debug.Log("OnConfigLoaded " + config.ToString());
        // Unsubscribing from both events makes this and OnErrorLoaded run at most once.
        remoteConfig.OnConfigLoaded -= OnConfigLoaded;
        remoteConfig.OnErrorLoaded -= OnErrorLoaded;

        try
        {
            if (config != null && config.GetField("api") != null)
            {
                remoteApi.API_url = config.GetField("api").str;
                // The download runs on this splash object, so it can be stopped if the object is
                // destroyed when the scene changes.
                StartCoroutine(remoteApi.DownloadRaskladsZip());
            }
            if (config != null && (bool)config.GetField("useGDPR") && config.GetField("useGDPR").b)
            {
                AdsManager.instance.useGDPR = config.GetField("useGDPR").b;
                string locale = Application.systemLanguage.ToString();
                // GDPR is shown only when no consent result is stored and the system language is
                // not Russian. For example, result_gdpr 0 with English goes to GDPR, while Russian
                // goes to Main.
                nextScene = PlayerPrefs.GetInt("result_gdpr", 0) == 0 && locale != "Russian" ? GDPR_SCENE : NEXT_SCENE;
            }
        }
        catch (System.Exception e)
        {
            // On any exception nextScene keeps its value, Main unless the GDPR branch already
            // changed it.
            Debug.Log(e.Message);
        }
    }

    private void OnErrorLoaded(string error)
    {
        Debug.Log("OnErrorLoaded " + error);
        remoteConfig.OnConfigLoaded -= OnConfigLoaded;
        remoteConfig.OnErrorLoaded -= OnErrorLoaded;
    }

    private void OnStartAudioManager()
    {
        Debug.Log("OnStartAudioManager");
        audioManager.OnStarted -= OnStartAudioManager;
        // Sounds are added only once the audio manager reports it has started.
        audioManager.AddSounds(sounds);
    }
}
