/*
 * Shared enums for audio clip names, ad types and ad outcomes, node kinds, map editor states,
 * languages, buy-button modes, message box answers and block replacement modes.
 */
using System;
using UnityEngine;

public enum AudioName
{
    //音效
    AddStarA,
    AddStarB,
    AddStarC,
    ChangePanel,
    CollectCard,
    CollectItem,
    CoinAdd,
    Confirm,
    CountDown,
    Failure,
    FlipBook,
    LinkLine,
    OpenBook,
    PlotMove,
    Reborn,
    SelectAvater,
    StartGame,
    StaticPlot,
    UnlockStory,
    Victory,
    //背景音乐
    AladdinLamp_BGM,
    Alice_BGM,
    InGame_BGM,
    MainMenu_BGM,
    SnowWhite_BGM,
}

public enum AdsType
{
    None,       
    VideoAds ,
    InterstitialAds ,
    RewardedVideo , 
    BannerAds,
    NativeAd,
}

/// <summary>
/// The explicit values pin each outcome to a fixed integer, so reordering the members doesn't
/// change what callers compare against.
/// </summary>
public enum AdsResult
{
    Finished = 0,
    Skipped = 1,
    Failed = 2,
    NotReady = 3,
    NetworkNotReachable = 4,
}

public enum BaseNodeType
{
    None,
    AvaterItem,
}

public enum MapEditorState
{ 
    PrepareState,     
    CollectPlace, 
    EditState,      
    RecordState,
}

public enum Language
{
    CHS
    ,CHT
    ,JPN
    ,ENU
    ,FRA
    ,DEU
    ,SPA
    ,POR
}

/// <summary>
/// Each language gets its own bit, in the same order as Language, so the flag value is 1 &lt;&lt;
/// (int)Language. For example, JPN is 2 in Language and 4 here, and CHS|ENU is 9.
/// </summary>
[System.FlagsAttribute]
public enum LanguageFlag
{
    CHS = 1
    , CHT = 2
    , JPN = 4
    , ENU = 8
    , FRA = 16
    , DEU = 32
    , SPA = 64
    , POR = 128
}

public enum BuyBtnCategory
{
    NormalBuy,  //正常购买
    PlayAD, //看广告
    Use,    //使用
    Using,  //正在使用中
}

public enum MessageBoxResult
{
    None,
    Yes,
    No,
    Cancel,
}

public enum BlockReplaceState
{
    None,
    ReplaceNormal,
    ReplaceStatic,
    ReplaceRotate,
}
