/*
 * Shows the platform rate-game prompt when story progress meets one of three conditions not yet
 * recorded in the player's RateGameFlag bits. The check runs on each enable and after every
 * successful server reply to the opera play-flag request. A single check prompts at most once,
 * records the bit on the server and returns. The conditions are tried in a fixed order, with page
 * node 1 first and node 6 last.
 */
using Core;
using Gravity.DOB;
using Gravity.Platform;
using UnityEngine;

public class RateGameController : MonoBehaviour
{
    private void Start()
    {
        // The handler is added in Start and removed in OnDestroy, so the server-reply path stays
        // live while the object is disabled.
        ClientService.Instance.ReplySetOperaPlayFlagEvent += OnReplySetOperaPlayFlagEvent;
    }

    private void OnEnable()
    {
        TriggerRateGame();
    }

    private void OnDestroy()
    {
        ClientService.Instance.ReplySetOperaPlayFlagEvent -= OnReplySetOperaPlayFlagEvent;
    }

    private void OnReplySetOperaPlayFlagEvent(LevelResult result)
    {
        if (result != LevelResult.Success) return;
        TriggerRateGame();
    }

    private void TriggerRateGame()
    {
        var currentPlayer = PlayerCharacter.Instance.PlayerMsg;
        var clientService = ClientService.Instance;
        var operaModel = GameStateManager.Instance.PageNodeDic[1];
        if (operaModel == null) return;
        // 全部阅读完毕之后触发评分
        {
            // Both node 1 conditions need slot A, so the StoryILevel3 prompt always comes first
            // and ReadStoryA can only follow on a later check once that bit is recorded.
            if (CheckStoryILevel3(operaModel) && (currentPlayer.RateGameFlag & PopItemFlag.StoryILevel3) == 0)
            {
                ServiceProviderManager.Instance.RateGame();
                clientService.ServerService.SetRateGameFlag(PopItemFlag.StoryILevel3);
                return;
            }

            if (CheckAllOperaFinish(operaModel) && (currentPlayer.RateGameFlag & PopItemFlag.ReadStoryA) == 0)
            {
                ServiceProviderManager.Instance.RateGame();
                clientService.ServerService.SetRateGameFlag(PopItemFlag.ReadStoryA);
                return;
            }

            operaModel = GameStateManager.Instance.PageNodeDic[6];
            if (operaModel == null) return;
            if (CheckAllOperaFinish(operaModel) && (currentPlayer.RateGameFlag & PopItemFlag.ReadStoryF) == 0)
            {
                ServiceProviderManager.Instance.RateGame();
                clientService.ServerService.SetRateGameFlag(PopItemFlag.ReadStoryF);
                return;
            }
        }
    }

    private bool CheckAllOperaFinish(LevelPageModel model)
    {
        // Requires one play bit per card, up to five cards. With three cards, A, B and C must all
        // be set; with zero or one card, only A is checked.
        bool allFinish = (model.NestState.PlayFlag & CardSlotItem.SlotA) != 0;
        if (model.NestLevelPageData.CardList.Count > 1)
        {
            allFinish = allFinish && ((model.NestState.PlayFlag & CardSlotItem.SlotB) != 0);
        }
        if (model.NestLevelPageData.CardList.Count > 2)
        {
            allFinish = allFinish && ((model.NestState.PlayFlag & CardSlotItem.SlotC) != 0);
        }
        if (model.NestLevelPageData.CardList.Count > 3)
        {
            allFinish = allFinish && ((model.NestState.PlayFlag & CardSlotItem.SlotD) != 0);
        }
        if (model.NestLevelPageData.CardList.Count > 4)
        {
            allFinish = allFinish && ((model.NestState.PlayFlag & CardSlotItem.SlotE) != 0);
        }
        return allFinish;
    }

    private bool CheckStoryILevel3(LevelPageModel model)
    {
        bool allFinish = (model.NestState.PlayFlag & CardSlotItem.SlotA) != 0;
        return allFinish;
    }
}
