/*
 * Runs the main menu scene. On start it registers the scene's sounds with the audio manager, finds
 * the quit, rules and settings dialogs and hides them instantly, sets up ads once if remote config
 * has arrived, and shows the main banner. The button handlers play a click sound and then open a
 * dialog or fade to the Klondike scene. Escape closes any open rules or settings dialog, or opens
 * the quit dialog when none was open. Escape presses are debounced to one per 100 ms.
 */
using System.Collections.Generic;
using UnityEngine;

public class MainScene : MonoBehaviour
{
    [SerializeField]
    public List<Sound> sounds;

    bool isPaused = false;

    private QuitBox quitBox;
    private DialogBox rulesBox;
    private SettingsBox settingsBox;
    /// <summary>
    /// Millisecond timestamp of the last accepted Escape press. Because it starts at zero, the
    /// first press always passes the debounce.
    /// </summary>
    private long lastClickMillisecondsTime = 0L;

    // Use this for initialization
    void Start()
    {
        AudioManager.instance.ClearSounds();
        AudioManager.instance.AddSounds(sounds);

        quitBox = GameObject.Find("QuitBox").GetComponent<QuitBox>();
        quitBox.OnShow += onShowDialog;
        quitBox.hide(0.0f);

        rulesBox = GameObject.Find("RulesBox").GetComponent<DialogBox>();
        rulesBox.hide(0.0f);

        settingsBox = GameObject.Find("SettingsBox").GetComponent<SettingsBox>();
        settingsBox.hide(0.0f);

        // Ads are set up only once, and only after remote config has loaded. The saved GDPR
        // consent defaults to granted (1) when it was never stored.
        if (RemoteConfig.instance.config != null && !AdsManager.instance.isInitialized)
        {
            AdsManager.instance.consentValue = PlayerPrefs.GetInt("result_gdpr_sdk", 1) == 1;
            AdsManager.instance.Init(RemoteConfig.instance.config);
        }

        AdsManager.instance.showBannerForScene("main");
        AdsManager.instance.showBanner(true);
    }

    public void OnStartButtonClick()
    {
        AudioManager.instance.PlaySound("sfx_button");
        Initiate.Fade("Klondike", Color.black, 10.0f);
    }

    public void OnRulesButtonClick()
    {
        AudioManager.instance.PlaySound("sfx_button");
        rulesBox.show();
    }

    public void OnSettingsButtonClick()
    {
        AudioManager.instance.PlaySound("sfx_button");
        settingsBox.show();
    }

    void OnGUI()
    {
        // OnGUI can run several times per frame, so the time check stops one key release from
        // being handled more than once.
        if (Input.GetKeyUp(KeyCode.Escape) && isFastClickDetected() > 0L)
        {
            Debug.Log("Escape detected");
            bool closeSomeDialog = false;
            if (rulesBox.isVisible)
            {
                rulesBox.hide();
                closeSomeDialog = true;
            }
            if (settingsBox.isVisible)
            {
                settingsBox.hide();
                closeSomeDialog = true;
            }
            if (!closeSomeDialog)
            {
                quitBox.show();
            }
        }
    }

    private void onShowDialog(DialogBox dialogBox)
    {
        Debug.Log("onShowDialog " + dialogBox.isVisible);
        // isPaused follows the visibility of the quit dialog only, since only that box is
        // subscribed to OnShow.
        isPaused = dialogBox.isVisible;
    }

    private long isFastClickDetected()
    {
        long result = -1L;
        // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. For example, presses
        // 60 ms apart give a delta of 60, which is at most 100, so the method returns -1 and
        // leaves the timestamp unchanged.
        long currentMillisecondsTime = System.DateTime.Now.Ticks / 10000L;
        long deltaTime = currentMillisecondsTime - lastClickMillisecondsTime;
        result = deltaTime <= 100L ? -1L : currentMillisecondsTime;
        if (result > 0L)
        {
            lastClickMillisecondsTime = currentMillisecondsTime;
        }
        return result;
    }
}
