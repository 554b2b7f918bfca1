/*
 * Names each panel and message box as a string key used with MessageBoxManager and ScreenManager.
 * It also wraps state-event registration behind a null check on ScreenManager and fills in default
 * arguments for the general text message box.
 */
using UnityEngine;
using System;
using Gravity.DOB;

public class ScreenStates
{
    /// <summary>
    /// Panel keys; each value equals its constant's name.
    /// </summary>
    public const string MainMenuPanel = "MainMenuPanel";
    public const string ShopPanel = "ShopPanel";
    public const string RolePanel = "RolePanel";
    public const string MissionPanel = "MissionPanel";
    public const string ImprintPanel = "ImprintPanel";
    public const string MechaPanel = "MechaPanel";
    public const string LuckDrawPanel = "LuckDrawPanel";
    public const string PetPanel = "PetPanel";
    public const string GameStoryPanel = "GameStoryPanel";
    public const string TimerDropsPanel = "TimerDropsPanel";
    public const string EndlessPanel = "EndlessPanel";
    public const string RankPanel = "RankPanel";
    public const string VIPPanel = "VIPPanel";
    public const string LevelNodePanel = "LevelNodePanel";
    public const string EmptyPanel = "EmptyPanel";
    public const string AvaterPanel = "AvaterPanel";
    public const string PokedexPanel = "PokedexPanel";
    public const string BookItroductionPanel = "BookItroductionPanel";
    public const string EndlessForePanel = "EndlessForePanel";
    public const string EndlessStoryPanel = "EndlessStoryPanel";

    /// <summary>
    /// Message box keys, passed to MessageBoxManager.Open and Close as in GameSettingViewModel.
    /// </summary>
    public const string GameSettingMessageBox = "GameSettingMessageBox";      
    public const string GeneralTextMessagebox = "GeneralTextMessagebox";                       
    public const string MaskMessageBox = "MaskMessageBox";
    public const string ItemInfoMessageBox = "ItemInfoMessageBox";
    public const string QuickPaymentMessageBox = "QuickPaymentMessageBox";
    public const string SelectPageMessageBox = "SelectPageMessageBox";
    /// <summary>
    /// Here the string value is BuyHintMessageBox rather than the constant's name, so any lookup by
    /// value uses that shorter key.
    /// </summary>
    public const string InGameBuyHintMessageBox = "BuyHintMessageBox";
    public const string CardStoryMessagebox = "CardStoryMessagebox";                           
    public const string StoryPlotMessagebox = "StoryPlotMessagebox";      
    public const string UnlockChapterMessageBox = "UnlockChapterMessageBox";
    public const string ExitGameMessageBox = "ExitGameMessageBox";
    public const string RewardPreviewMessagebox = "RewardPreviewMessagebox";
    public const string SubscriptionExplainMessageBox = "SubscriptionExplainMessageBox";
    public const string SubscriptionMessageBox = "SubscriptionMessageBox";
    public const string ChildGiftMessageBox = "ChildGiftMessageBox";
    public const string GeneralMessageBox = "GeneralMessageBox";
    public const string CompensateGiftMessageBox = "CompensateGiftMessageBox";
    public const string FatherGiftMessageBox = "FatherGiftMessageBox";
    public const string DialyRewardMessageBox = "DialyRewardMessageBox";
    public const string DialyMissionMessageBox = "DialyMissionMessageBox";
    public const string EndlessStepMessageBox = "EndlessStepMessageBox";
    public const string EndlessChallengeMessageBox = "EndlessChallengeMessageBox";
    public const string HelpMessageBox = "HelpMessageBox";
    public const string GachaboxMessageBox = "GachaboxMessageBox";
    public const string PetMessagebox = "PetMessagebox";
    public const string RandomGachaboxMessagebox = "RandomGachaboxMessagebox";
    public const string GooglePlayMessageBox = "GooglePlayMessageBox";

    /// <summary>
    /// Registration is skipped silently when ScreenManager has no instance, so enter and exit never
    /// fire for that name. UnregisterStateEvent behaves the same way.
    /// </summary>
    public static void RegisterStateEvent(string name, Action enter, Action exit)
    {
        if (ScreenManager.Instance != null)
        {
            ScreenManager.Instance.RegisterStateEvent(name, enter, exit);
        }
    }

    public static void UnregisterStateEvent(string name, Action enter, Action exit)
    {
        if (ScreenManager.Instance != null)
        {
            ScreenManager.Instance.UnregisterStateEvent(name, enter, exit);
        }
    }   

    public static void PopGeneralTextMessagebox(string title, string message, Action<MessageBoxResult> callback)
    {
        MessageBoxManager.MessageBoxArgs generalTextMessageBoxArgs = new MessageBoxManager.MessageBoxArgs();
        generalTextMessageBoxArgs.titleText = title;
        // A null or empty title is replaced by a fixed default title, so titleText is never empty.
        if (string.IsNullOrEmpty(title))
        {
            generalTextMessageBoxArgs.titleText = "提 示";
        }
        generalTextMessageBoxArgs.messageText = message;
        generalTextMessageBoxArgs.resultCallback = callback;
        // A null callback becomes a no-op lambda, so resultCallback is never null when the box
        // reports a result.
        if (callback == null)
        {
            generalTextMessageBoxArgs.resultCallback = (MessageBoxResult) => { };
        }

        // For example, PopGeneralTextMessagebox(null, message, null) opens GeneralTextMessagebox
        // with the default title and an empty callback. Unlike the state-event wrappers, this
        // opens without checking MessageBoxManager.Instance.
        MessageBoxManager.Instance.Open(GeneralTextMessagebox, generalTextMessageBoxArgs);
    }
}
