/*
 * Holds the game's sound, ad and push-notification settings in one lazily created instance and
 * writes every change through to Unity PlayerPrefs. InitInstance must run before the getters
 * reflect stored values. It reads the configured flag, then either loads each stored value or
 * writes first-run defaults through the setters. Booleans are kept in PlayerPrefs as integers 1 or
 * 0 by the two static helpers.
 */
using UnityEngine;

public class GameSetting
{
    /// <summary>
    /// PlayerPrefs key names; renaming one leaves values saved under the old key unread.
    /// </summary>
    public const string SettingConfigString = "InitConfig";
    public const string CloseAdsString = "CloseAds";
    public const string MuteSound = "MuteSound";
    public const string SoundVolumeString = "SoundVolume";
    public const string EffectVolumeString = "EffectVolume";
    public const string OpenMessagePushString = "OpenMessagePush";
    public const string OpenFriendMessageString = "OpenFriendMessage";
    public const string OpenHpRestoreMessageString = "OpenHpRestoreMessage";

    private bool settingConfig = false;  //游戏设置标记
    private bool isMute = false; //音乐设置  true：静音 false:非静音
    private bool isCloseAds;
    /// <summary>
    /// Stays 0 until InitInstance loads a stored value or applies the first-run default of 0.7.
    /// </summary>
    private float soundVolume = 0; //滑动条 音量大小 
    private float effectVolume = 0; //滑动条 音效大小
    private bool isOpenMessagePush = false; //开启消息推送 true:开启
    private bool isOpenFriendMessage = false; //开启好友求救消息推送
    private bool isOpenHpRestoreMessage = false; //开启体力恢复消息推送

    private GameSetting()
    {
    }

    public bool SettingConfig
    {
        get => settingConfig;
        set
        { 
            settingConfig = true;
            PlayerPrefsSetBool(SettingConfigString, true); 
        }
    }

    public bool IsMute
    {
        get => isMute;
        set
        {
            // Stores isMute and marks the settings as configured.
            isMute = value;
            PlayerPrefsSetBool(MuteSound, value);
            SettingConfig = true;
            PlayerPrefs.Save();
        }
    }

    public bool IsCloseAds
    {
        get => isCloseAds;
        set
        {
            // Stored in PlayerPrefs; the volume and push setters below write theirs as well.
            isCloseAds = value;
            PlayerPrefsSetBool(CloseAdsString, value);
        }
    }

    public float SoundVolume
    {
        get => soundVolume;
        set { soundVolume = value; PlayerPrefs.SetFloat(SoundVolumeString, value); PlayerPrefs.Save(); }
    }

    public float EffectVolume
    {
        get => effectVolume;
        set { effectVolume = value; PlayerPrefs.SetFloat(EffectVolumeString, value); PlayerPrefs.Save(); }
    }

    public bool IsOpenMessagePush
    {
        get => isOpenMessagePush;
        set { isOpenMessagePush = value; PlayerPrefsSetBool(OpenMessagePushString, value); }
    }

    public bool IsOpenFriendMessage
    {
        get => isOpenFriendMessage;
        set { isOpenFriendMessage = value; PlayerPrefsSetBool(OpenFriendMessageString, value); }
    }

    public bool IsOpenHpRestoreMessage
    {
        get => isOpenHpRestoreMessage;
        set { isOpenHpRestoreMessage = value; PlayerPrefsSetBool(OpenHpRestoreMessageString, value); }
    }

    /// <summary>
    /// The empty static constructor stops the runtime from initializing the field early, so the
    /// instance is built on the first read of Instance, once, under the runtime's
    /// type-initialization lock.
    /// </summary>
    private class Nested
    {
        static Nested()
        {
        }

        internal static readonly GameSetting instance = new GameSetting();
    }

    public static GameSetting Instance => Nested.instance;

    public void InitInstance()
    {
        // Assigned to the field directly, so reading the flag does not write it back.
        settingConfig = PlayerPrefsGetBool(SettingConfigString);
        if (settingConfig == true)
        {
            // The first four values go through their setters and are written back to PlayerPrefs
            // unchanged, while the last three are assigned to fields without a write.
            IsMute = PlayerPrefsGetBool(MuteSound);
            IsCloseAds = PlayerPrefsGetBool(CloseAdsString);
            SoundVolume = PlayerPrefs.GetFloat(SoundVolumeString);
            EffectVolume = PlayerPrefs.GetFloat(EffectVolumeString);
            isOpenMessagePush = PlayerPrefsGetBool(OpenMessagePushString);
            isOpenFriendMessage = PlayerPrefsGetBool(OpenFriendMessageString);
            isOpenHpRestoreMessage = PlayerPrefsGetBool(OpenHpRestoreMessageString);
        }
        else 
        {
            // On first run, setting IsMute writes the configured flag and each setter stores its
            // default, so the next start loads these defaults from the stored keys.
            IsMute = false;
            IsCloseAds = false;
            SoundVolume = 0.7f;
            EffectVolume = 0.7f;
            IsOpenMessagePush = true;
            IsOpenFriendMessage = true;
            IsOpenHpRestoreMessage = true;
        }
    }

    public static void PlayerPrefsSetBool(string name, bool value)
    {
        // true is stored as 1 and false as 0, and each call saves to disk immediately.
        PlayerPrefs.SetInt(name, value == true ? 1 : 0);
        PlayerPrefs.Save();
    }

    public static bool PlayerPrefsGetBool(string name)
    {
        // Any non-zero integer reads as true; a key never written returns GetInt's default of 0,
        // so it reads as false.
        return PlayerPrefs.GetInt(name) == 0 ? false : true;
    }
}
