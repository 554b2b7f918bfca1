/*
 * Gathers game-wide limits and tuning values in one static class. HeartRefillTime is static
 * readonly rather than const because a TimeSpan cannot be a C# constant.
 */
using System;

namespace Gravity.DOB
{
    public static class Config
    {
        public const int MaxItemCount = 9999;
        public const int MaxDailyHeartContainerBuyCount = 10;
        public const int MaxHeartCapacity = 99;
        /// <summary>
        /// TimeSpan.FromMinutes(6) equals 360 seconds.
        /// </summary>
        public static readonly TimeSpan HeartRefillTime = TimeSpan.FromMinutes(6);
        public const int ReviveCostCNY = 2;
        public const int FreeReviveLevel = 2;
        public const int StoryLevelReviveMaxCount = 30000;
        public const int SequenceGachaBoxCount = 10;

        public const int UnlockCrushStoryLevel = 8;
        public const string defaultIcon = "icon_Character_Avatar_1";

        public const int LadderGroupRankEnd = 49;

        public const int MaxMailCapacity = 30;

        public const int DefaultHeartBuyCount = 3;

        public const int MaxDailyRewardDays = 7;
        
        public const int MaxEndlessGachabox = 4;

        public const int MaxOpenGachaboxAmount = 1;

        public const int EndlessUseHesrt = 30;

        public const int AvatarRewardFactor = 1;

        /// <summary>
        /// This has the same numeric value as MaxItemCount, but the two are separate constants.
        /// </summary>
        public const int EndlessChapterID = 9999;
    }    
}
