/*
 * Five toggles mirror settings kept in PlayerPrefs as 1 or 0, and a missing key counts as on.
 * Start subscribes a handler to each toggle's OnSwitch event, then sets each toggle from its saved
 * value. The click methods only invert a toggle's isOn. Each switch handler plays the button sound
 * and saves the new value. Sound, music and screen also apply the value at once, to the
 * AudioManager or to screen sleep.
 */
using UnityEngine;

public class SettingsBox : DialogBox
{
    public MyToggle tgSound;
    public MyToggle tgMusic;
    public MyToggle tgWin;
    public MyToggle tgScreen;
    public MyToggle tgStep;

    public override void Start()
    {
        base.Start();
        tgSound.OnSwitch += OnSoundSwitch;
        tgMusic.OnSwitch += OnMusicSwitch;
        tgWin.OnSwitch += OnWinSwitch;
        tgScreen.OnSwitch += OnScreenSwitch;
        tgStep.OnSwitch += OnStepSwitch;
        // UI
        tgSound.ChangeValue(PlayerPrefs.GetInt("SoundSwitch", 1) == 1).animationEnabled = true;
        tgMusic.ChangeValue(PlayerPrefs.GetInt("MusicSwitch", 1) == 1).animationEnabled = true;
        tgWin.ChangeValue(PlayerPrefs.GetInt("WinSwitch", 1) == 1).animationEnabled = true;
        tgScreen.ChangeValue(PlayerPrefs.GetInt("ScreenSwitch", 1) == 1).animationEnabled = true;
        tgStep.ChangeValue(PlayerPrefs.GetInt("StepSwitch", 1) == 1).animationEnabled = true;
    }

    public void OnSoundClick()
    {
        Debug.Log("OnSoundClick");
        tgSound.toggle.isOn = !tgSound.toggle.isOn;
    }

    public void OnMusicClick()
    {
        Debug.Log("OnMusicClick");
        tgMusic.toggle.isOn = !tgMusic.toggle.isOn;
    }

    public void OnWinClick()
    {
        Debug.Log("OnWinClick");
        tgWin.toggle.isOn = !tgWin.toggle.isOn;
    }

    public void OnScreenClick()
    {
        Debug.Log("OnScreenClick");
        tgScreen.toggle.isOn = !tgScreen.toggle.isOn;
    }

    public void OnStepClick()
    {
        Debug.Log("OnStepClick");
        tgStep.toggle.isOn = !tgStep.toggle.isOn;
    }

    void OnSoundSwitch(bool value)
    {
        Debug.Log("OnSoundSwitch " + value);
        AudioManager.instance.PlaySound("sfx_button");
        // Saved as 1 or 0 to match the == 1 test in Start.
        PlayerPrefs.SetInt("SoundSwitch", value ? 1 : 0);
        AudioManager.instance.SfxSwitch(value);
    }

    void OnMusicSwitch(bool value)
    {
        Debug.Log("OnMusicSwitch " + value);
        AudioManager.instance.PlaySound("sfx_button");
        PlayerPrefs.SetInt("MusicSwitch", value ? 1 : 0);
        AudioManager.instance.MusicSwitch(value);
    }

    void OnWinSwitch(bool value)
    {
        Debug.Log("OnWinSwitch " + value);
        AudioManager.instance.PlaySound("sfx_button");
        // WinSwitch and StepSwitch are only saved here; this class applies nothing else for them.
        PlayerPrefs.SetInt("WinSwitch", value ? 1 : 0);
    }

    void OnScreenSwitch(bool value)
    {
        Debug.Log("OnScreenSwitch " + value);
        AudioManager.instance.PlaySound("sfx_button");
        PlayerPrefs.SetInt("ScreenSwitch", value ? 1 : 0);
        // When on, the screen never dims; when off, it goes back to the device's own sleep
        // setting.
        Screen.sleepTimeout = value ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
    }

    void OnStepSwitch(bool value)
    {
        Debug.Log("OnStepSwitch " + value);
        AudioManager.instance.PlaySound("sfx_button");
        PlayerPrefs.SetInt("StepSwitch", value ? 1 : 0);
    }
}
