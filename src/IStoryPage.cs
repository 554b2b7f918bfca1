/*
 * A story page contract: card and story ID lists, a stage ID, two card slot markers, and story
 * finish and first-play checks.
 */
using System.Collections.Generic;
using Gravity.DOB;
using UnityEngine;


public interface IStoryPage  {

    List<string> CardList { get; }

    List<string> StoryList { get; }

    bool CheckStoryFinishState(StoryItemModel story);

    bool CheckIsStoryFirstPlay(StoryItemModel strory);

    string StageID { get; }

    CardSlotItem CardSlotFlag { get; }

    CardSlotItem PlayFlag { get; }
}
