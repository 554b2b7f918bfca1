/*
 * Runs the game-entry startup step as an ITask. StartTask shows the store object and starts a
 * coroutine. The coroutine initialises the network core, then issues the inventory, player, state
 * and last-level requests on successive frames before beginning the local game. Done and progress
 * switch to true and 1 as soon as the requests are issued, without waiting for any reply. The
 * last-level reply comes back through the event subscribed in Start, which updates the splash
 * avatar and caches the level ID.
 */
namespace Gravity.DOB
{
    using System.Collections.Generic;
    using UnityEngine;
    using System.Collections;
    using DOB;

    public class StartGame : MonoBehaviour, ITask {
        private bool done;
        private float progress;
        public GameObject store;

        public float Progress {
            get {
                return progress;
            }
        }

        public bool IsDone {
            get {
                return done;
            }
        }

        private void Start() {
            ClientService.Instance.ReplyGetLastLevelIDEvent += Instance_ReplyGetLastLevelIDEvent;
        }

        private void OnDestroy() {
            ClientService.Instance.ReplyGetLastLevelIDEvent -= Instance_ReplyGetLastLevelIDEvent;
        }

        public void StartTask() {
            // 魔改的加载页面提前进加载页面
            store.SetActive(true); 
            StartCoroutine(LoadingAsync());
        }
        
        // 缓存关卡ID，更新关卡数据
        private void Instance_ReplyGetLastLevelIDEvent(int levelID) {
            var characterName = PlayerCharacter.Instance.PlayerMsg.SelectedCharacter;
            var characterData = GameDataSet.Instance.GetCharacterItemData(characterName);
            // The avatar asset is taken from the item data of the player's currently selected
            // character, looked up by that character's name.
            SplashCartoonController.Instance.ChangeAvatar(levelID, characterData.AssetName);
            GameStateManager.Instance.lastCachedLevelID = levelID;
        }

        private IEnumerator LoadingAsync() {

            NetworkCore.Instance.Init();

            // Each yield null defers the next step by one frame, so the initialisation and the
            // requests are spread across consecutive frames.
            yield return null;
            GlobalManager globalManager = GlobalManager.Instance;

            yield return null;
            IServerService server = ClientService.Instance.ServerService;

            server.GetInventoryData();

            yield return null;
            server.GetPlayerData();

            yield return null;
            server.GetStateData();

            yield return null;
            server.GetLastLevelID();

            LocalServerService.Instance.BeginGame();

            done = true;
            progress = 1f;
        }
    } 
}
