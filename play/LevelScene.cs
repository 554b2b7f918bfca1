using System;
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// The level scene (every LevelData.SceneAssetName) and the prefabs its code instantiates, as the scene and prefab
    /// files would hold them; plus what Unity does around a level: the EventSystem's pointer events on a block and the
    /// physics trigger contacts of pickups and spikes with the character.
    /// </summary>
    public static class LevelScene
    {
        private static readonly Direction[] Sides = { Direction.Right, Direction.Left, Direction.Forward, Direction.Back };
        private static readonly Direction[] Shapes =
        {
            Direction.LeftForward, Direction.LeftBack, Direction.RightBack, Direction.RightForward,
            Direction.LeftRight, Direction.ForwardBack, Direction.Both
        };
        private static readonly string[] Boxes =
        {
            "BuyHintMessageBox", "EndlessStepMessageBox", "EndlessChallengeMessageBox", "RandomGachaboxMessagebox"
        };

        private static List<MapManager.TerrianPrefabConfig> terrains;
        private static GameObject player, bg, collect, hint, pitfall, fly, sound;

        public static void Register()
        {
            terrains = new List<MapManager.TerrianPrefabConfig>();
            foreach (Direction shape in Shapes)
            {
                AddTerrain(shape.ToString(), TerrainType.Normal, shape);
                AddTerrain("Drag" + shape, TerrainType.Draggable, shape);
            }
            AddTerrain("DragNone", TerrainType.Draggable, Direction.None);
            AddTerrain("StartPoint", TerrainType.StartPoint, Direction.None);
            AddTerrain("GoalZone", TerrainType.GoalZone, Direction.None);

            player = EngineHost.CreatePrefab("Player");
            player.tag = "Player";
            var character = player.AddComponent<MainCharacter>();
            character.blockWidth = MapManager.BlockWidth;
            character.model = Build.Child(player, "model");
            character.characterModel = Build.Child(character.model, "characterModel").transform;
            Build.Fill(character, player);
            player.AddComponent<Collider>();
            player.AddComponent<Rigidbody>();
            var customization = player.AddComponent<CustomizationController>();
            customization.owner = character;
            customization.modelParent = character.characterModel;
            Build.Fill(customization, player);

            bg = EngineHost.CreatePrefab("Bg");
            bg.AddComponent<BlockSelector>();
            collect = EngineHost.CreatePrefab("Collect");
            Build.Fill(collect.AddComponent<CollectItem>(), collect);
            pitfall = EngineHost.CreatePrefab("Pitfall");
            Build.Fill(pitfall.AddComponent<PitfallItem>(), pitfall);
            hint = EngineHost.CreatePrefab("Hint");
            hint.AddComponent<HintItem>().arms = Sides.Select(side => Part<SpriteRenderer>(hint, side.ToString())).ToArray();
            fly = EngineHost.CreatePrefab("CollectFly");
            fly.AddComponent<ViewFlyItem>().duration = 0.5f;
            sound = EngineHost.CreatePrefab("Sound");
            sound.AddComponent<AudioSource>();

            foreach (string scene in Build.DataValues("SceneAssetName", "Data/Common/LevelData"))
            {
                EngineHost.RegisterScene(scene, BuildScene);
            }
        }

        /// <summary>
        /// A swipe on the block at the cell, as the EventSystem sends it (begin, a drag 50 px that way, end), then the
        /// frames of the slide; says where the block went and the route the game then lights.
        /// </summary>
        public static string Drag(int row, int col, string dir)
        {
            BlockItem block = BlockAt(row, col);
            if (block == null)
            {
                return "no block";
            }
            Vector2 step;
            switch (dir.ToLowerInvariant())
            {
                case "up": step = new Vector2(0, 50); break;
                case "down": step = new Vector2(0, -50); break;
                case "left": step = new Vector2(-50, 0); break;
                case "right": step = new Vector2(50, 0); break;
                default: return "direction is Up, Down, Left or Right";
            }
            Vector2 start = MapManager.Instance.sceneCamera.WorldToScreenPoint(block.transform.position);
            var press = new PointerEventData { position = start };
            var moved = new PointerEventData { position = start + step };
            block.OnBeginDrag(press);
            block.OnDrag(moved);
            block.OnEndDrag(moved);
            string result = block.rowIndex == row && block.columnIndex == col
                ? "not moved"
                : string.Format("moved to ({0},{1})", block.rowIndex, block.columnIndex);
            EngineHost.RunFor(block.moveDuration + EngineHost.FrameTime);
            return result + "; " + Route();
        }

        /// <summary>
        /// A tap on the block at the cell, then the frames of its rotation; says the block's shape and the lit route.
        /// </summary>
        public static string Click(int row, int col)
        {
            BlockItem block = BlockAt(row, col);
            if (block == null)
            {
                return "no block";
            }
            Direction before = block.terrainDirection;
            block.OnPointerClick(new PointerEventData { position = MapManager.Instance.sceneCamera.WorldToScreenPoint(block.transform.position) });
            EngineHost.RunFor(block.rotateDuration + EngineHost.FrameTime);
            string result = block.terrainDirection == before ? "not rotated" : "rotated to " + block.terrainDirection;
            return result + "; " + Route();
        }

        private static BlockItem BlockAt(int row, int col)
        {
            return UnityEngine.Object.FindObjectsOfType<BlockItem>().FirstOrDefault(b => b.rowIndex == row && b.columnIndex == col);
        }

        /// <summary>
        /// The cells under a route-coloured hint, the glow the game puts on the traced route (start and goal carry none).
        /// </summary>
        private static string Route()
        {
            MapManager map = MapManager.Instance;
            var cells = new List<string>();
            foreach (HintItem item in UnityEngine.Object.FindObjectsOfType<HintItem>())
            {
                if (item.lastSetDirection == Direction.None || item.arms[0].color.Equals(item.solutionColor))
                {
                    continue;
                }
                Vector3 p = item.transform.localPosition;
                int row = Mathf.RoundToInt(map.mapRowCount / 2 - (p.y + (map.mapRowCount % 2 == 0 ? MapManager.HalfBlockWidth : 0)) / MapManager.BlockWidth);
                int col = Mathf.RoundToInt(p.x / MapManager.BlockWidth + map.mapColumnCount / 2 - (map.mapColumnCount % 2 == 0 ? 0.5f : 0));
                cells.Add(string.Format("({0},{1})", row, col));
            }
            cells.Sort(string.CompareOrdinal);
            bool connected = GamePlayStateController.Instance.EnableAccMask;
            return "lit " + (cells.Count == 0 ? "none" : string.Join(" ", cells)) + (connected ? ", connected to the goal" : "");
        }

        private static void AddTerrain(string name, TerrainType type, Direction shape)
        {
            GameObject prefab = EngineHost.CreatePrefab(name);
            bool startGoal = type == TerrainType.StartPoint || type == TerrainType.GoalZone;
            BlockItem block = startGoal ? prefab.AddComponent<StartGoalBlock>() : prefab.AddComponent<BlockItem>();
            block.terrainType = type;
            block.terrainDirection = shape;
            block.moveDuration = 0.25f;
            block.scaleInDuration = 0.25f;
            block.selectDuration = 0.2f;
            block.rotateItems = Shapes.Select(d => new BlockItem.PositionItem { direction = d, targetTransform = Part<SpriteRenderer>(prefab, d.ToString()).transform }).ToArray();
            // One anchor on each edge, its right axis pointing out of the tile: the heading of a walk leaving that way.
            block.positionItems = Sides.Select(d => new BlockItem.PositionItem { direction = d, targetTransform = Anchor(prefab, d) }).ToArray();
            if (startGoal)
            {
                ((StartGoalBlock)block).configData = Sides.Select(d => new StartGoalBlock.ConfigData
                {
                    direction = d, view = Build.Child(prefab, d + "View"), cardView = Build.Child(prefab, d + "CardView"), startPoint = Anchor(prefab, d)
                }).ToArray();
            }
            Build.Fill(block, prefab);
            terrains.Add(new MapManager.TerrianPrefabConfig { type = (MapTerrainType)Enum.Parse(typeof(MapTerrainType), name), prefab = prefab });
        }

        private static Transform Anchor(GameObject block, Direction side)
        {
            Transform anchor = Build.Child(block, side + "Edge").transform;
            anchor.localPosition = BlockItem.GetVector3ByDirection(side) * MapManager.HalfBlockWidth;
            float angle = side == Direction.Forward ? 90 : side == Direction.Left ? 180 : side == Direction.Back ? -90 : 0;
            anchor.localRotation = Quaternion.Euler(0, 0, angle);
            return anchor;
        }

        private static void BuildScene()
        {
            GameObject root = Build.Root("Level");
            Build.Add<TimeController>(Build.Child(root, "TimeController"));
            GameObject audio = Build.Child(root, "GameAudioManager");
            var sounds = Enum.GetValues(typeof(AudioName)).Cast<AudioName>().Select(name => Part<AudioSource>(audio, name.ToString())).ToList();
            Build.Add<GameAudioManager>(audio, a =>
            {
                a.baseAudioPrefab = sound;
                a.loopBgm = sounds.First(s => s.name == "InGame_BGM");
                a.loopBgm.clip = new AudioClip { name = "InGame_BGM" };
            });

            GameObject cameras = Build.Child(root, "Cameras");
            Camera sceneCamera = Part<Camera>(cameras, "SceneCamera");
            sceneCamera.gameObject.tag = "MainCamera";
            Camera uiCamera = Part<Camera>(cameras, "UICamera");

            var gacha = Build.Add<RnadomGachaboxViewModel>(Build.Child(root, "RnadomGachaboxViewModel"));
            var game = Build.Add<GamePlayStateController>(Build.Child(root, "GamePlayStateController"));
            game.randomGachabox = gacha;
            Build.Add<InGameGameData>(Build.Child(root, "InGameGameData"));
            Build.Add<TaskViewModel>(Build.Child(root, "TaskViewModel"));
            Build.Add<InGameCollectItemController>(Build.Child(root, "InGameCollectItemController"));
            Build.Add<LevelStateMachine>(Build.Child(root, "LevelStateMachine"));
            Build.Add<TutorialManager>(Build.Child(root, "TutorialManager"));

            GameObject mapObject = Build.Child(root, "MapManager");
            var map = Build.Add<MapManager>(mapObject);
            map.mapRoot = Build.Child(mapObject, "MapRoot");
            map.configs = terrains.ToArray();
            map.playerPrefab = player;
            map.bgPrefab = bg;
            map.collectPrefab = collect;
            map.hintPrefab = hint;
            map.pitfallPrefab = pitfall;
            map.sceneCamera = sceneCamera;
            map.rippleEffect = Build.Add<RippleEffect>(sceneCamera.gameObject);
            Build.Fill(map, mapObject);

            GameObject flyObject = Build.Child(root, "StarFlyController");
            var stars = Build.Add<StarFlyController>(flyObject);
            stars.collectFlyPrefab = fly;
            stars.uiCamera = uiCamera;
            stars.starTarget = new[] { new StarFlyController.StarConfig(), new StarFlyController.StarConfig(), new StarFlyController.StarConfig() };
            for (int i = 0; i < stars.starTarget.Length; i++)
            {
                Build.Fill(stars.starTarget[i], Build.Child(flyObject, "Star" + (i + 1)));
            }
            stars.helpFlickerAnimator = Part<Animator>(flyObject, "HelpButton");
            stars.accFlickerAnimator = Part<Animator>(flyObject, "AccelerateButton");
            Build.Add<Image>(stars.helpFlickerAnimator.gameObject);
            Build.Add<Image>(stars.accFlickerAnimator.gameObject);
            Build.Fill(stars, flyObject);

            BuildResultScreen(root, uiCamera);

            Build.Add<NewCollectItemViewModel>(Build.Child(root, "NewCollectItemViewModel"));
            Build.Add<GamePauseMenuViewModel>(Build.Child(root, "GamePauseMenuViewModel"));
            Build.Add<InGameShopViewModel>(Build.Child(root, "InGameShopViewModel")).configs = new[]
            {
                ShopConfig(PowerUpType.Hint, 3, "Hint.Hint"), ShopConfig(PowerUpType.Step, 4, "Hint.Step"), ShopConfig(PowerUpType.Still, 5, "Hint.Still")
            };
            var steps = Build.Add<UseStepItemViewModel>(Build.Child(root, "UseStepItemViewModel"));
            var challenge = Build.Add<InGameChallengeCountViewModel>(Build.Child(root, "InGameChallengeCountViewModel"));
            Build.Add<AdvertisementViewModel>(Build.Child(root, "AdvertisementViewModel"));

            Build.Add<ScreenManager>(Build.Child(root, "ScreenManager")).startState = "GamePanel";
            Build.Add<SceneResourceController>(Build.Child(root, "SceneResourceController"));
            Build.Add<BlockDragController>(Build.Child(root, "BlockDragController"));
            var instances = Build.Add<InstanceManager>(Build.Child(root, "InstanceManager"));
            instances.useStepViewModel = steps;
            instances.challengeCount = challenge;
            Build.Add<TriggerContacts>(Build.Child(root, "Physics"));
            GameObject boxes = StartScene.MessageBoxes(Boxes);
            // The buy box's labels (its first panel): reading CostDesc picks the item that its BuyCommand buys.
            GameObject buyView = Build.Child(boxes.transform.GetChild(0).gameObject, "InGameShopView");
            Build.Add<DataContext>(buyView, d => d.sourceName = "InGameShopViewModel");
            foreach (string path in new[] { "TitleName", "CostDesc", "ItemCount" })
            {
                Build.Add<CultureTextBinder>(Build.Child(buyView, path), c => c.textSourcePath = path);
            }
            Build.Wake(boxes, root);
        }

        /// <summary>
        /// The result screen: card sequence (fly in, scale, fade, wait for a tap, move to the top, menu), star rows and
        /// reward pops, the story/daily/endless menus and the fail view.
        /// </summary>
        private static void BuildResultScreen(GameObject root, Camera uiCamera)
        {
            GameObject screen = Build.Child(root, "InGameCardController");
            var card = Build.Add<InGameCardController>(screen);
            card.uiCamera = uiCamera;
            card.fadeOutDuration = 0.5f;
            card.starDownDuration = 0.5f;
            card.cardFlyInConfig.duration = 1;
            card.cardFlyInConfig.nextStateName = "ScaleState";
            card.cardFlyInConfig.moveItem = Part<Image>(screen, "Card").transform;
            card.currentScaleConfig.duration = 0.5f;
            card.currentScaleConfig.nextStateName = "AlphaFadeState";
            card.alphaFadeConfig.duration = 0.5f;
            card.alphaFadeConfig.nextStateName = "WaitState";
            card.cardMoveTopConfig.duration = 0.5f;
            card.cardMoveTopConfig.nextStateName = "WaitMenuAnimationState";
            card.cardMoveTopConfig.menuRoot = Menu(screen, "CardMenu");
            card.normalModeRoot = Menu(screen, "StoryMenu");
            card.dailyModeRoot = Menu(screen, "DailyMenu");
            card.endlessModeRoot = Menu(screen, "EndlessMenu");
            card.cardStars = Enumerable.Range(1, 3).Select(i => Build.Child(screen, "CardStar" + i)).ToArray();
            card.normalStars = Enumerable.Range(1, 3).Select(i => Build.Child(screen, "Star" + i)).ToArray();
            card.dailyStars = Enumerable.Range(1, 3).Select(i => Build.Child(screen, "DailyStar" + i)).ToArray();
            card.cardRewards = Enumerable.Range(1, 3).Select(i => Reward(screen, "CardReward" + i)).ToArray();
            card.normalRewards = Enumerable.Range(1, 3).Select(i => Reward(screen, "Reward" + i)).ToArray();
            Build.Fill(card, screen);
        }

        private static GameObject Menu(GameObject parent, string name)
        {
            GameObject menu = Build.Child(parent, name);
            menu.SetActive(false);
            Build.Add<Animator>(menu);
            return menu;
        }

        private static Animator Reward(GameObject parent, string name)
        {
            var reward = Part<Animator>(parent, name);
            Part<Text>(reward.gameObject, "Amount");
            return reward;
        }

        private static InGameShopViewModel.ShopItemConfig ShopConfig(PowerUpType type, int shopItemID, string key)
        {
            return new InGameShopViewModel.ShopItemConfig { itemType = type, shopItemID = shopItemID, shopCNYItemID = 1, descKey = key + ".Desc" };
        }

        private static T Part<T>(GameObject parent, string name) where T : Component
        {
            return Build.Child(parent, name).AddComponent<T>();
        }

        /// <summary>
        /// Unity's physics in the level: a pickup or spike whose trigger the character's collider enters (its centre
        /// within 0.75 of the character, in the map plane) gets OnTriggerEnter once per entry.
        /// </summary>
        private class TriggerContacts : MonoBehaviour
        {
            private readonly HashSet<GameObject> touching = new HashSet<GameObject>();

            private void Update()
            {
                MapManager map = MapManager.Instance;
                if (!map || map.CharacterList == null)
                {
                    return;
                }
                IEnumerable<Component> triggers = FindObjectsOfType<CollectItem>().Cast<Component>().Concat(FindObjectsOfType<PitfallItem>());
                foreach (Component trigger in triggers.ToList())
                {
                    Collider body = map.CharacterList.Select(c => c.GetComponent<Collider>())
                        .FirstOrDefault(c => Vector2.Distance(c.transform.position, trigger.transform.position) < 0.75f);
                    if (body == null)
                    {
                        touching.Remove(trigger.gameObject);
                    }
                    else if (touching.Add(trigger.gameObject))
                    {
                        trigger.gameObject.SendMessage("OnTriggerEnter", body);
                    }
                }
            }
        }
    }
}
