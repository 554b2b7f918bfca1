using System;
using System.Collections.Generic;
using System.Linq;
using Gravity.DataBinding;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Play
{
    /// <summary>
    /// The "MainMenu" scene: menus and message boxes by the names the code opens, one object per
    /// view model, the managers; and the character and pet prefabs the menus load.
    /// </summary>
    public static class MainMenuScene
    {
        static readonly string[] Menus =
        {
            "MainMenuPanel", "LevelNodePanel", "EndlessForePanel", "ShopPanel", "AvaterPanel", "PokedexPanel", "RankPanel",
            "LevelNodeForePanel", "EndlessLevelPanel", "EndlessLevelNodeForePanel"
        };

        static readonly string[] MessageBoxes =
        {
            "GameSettingMessageBox", "SubscriptionExplainMessageBox", "SubscriptionMessageBox", "DialyRewardMessageBox",
            "DialyMissionMessageBox", "GachaboxMessageBox", "PetMessagebox", "ChildGiftMessageBox", "FatherGiftMessageBox",
            "CompensateGiftMessageBox", "QuickPaymentMessageBox", "UnlockChapterMessageBox", "BookItroductionPanel",
            "SelectPageMessageBox", "RewardPreviewMessagebox", "ItemInfoMessageBox", "CardStoryMessagebox", "EndlessStoryPanel",
            "StoryPlotMessagebox", "LevelAdMessageBox", "HelpMessageBox", "ExitGameMessageBox", "GooglePlayMessageBox",
            "MaskMessageBox", StartScene.MessageBoxYesNo
        };

        public static void Register()
        {
            EngineHost.RegisterScene("MainMenu", Load);
            foreach (string asset in Build.DataValues("AssetName", "Data/Common/CharacterItemData"))
            {
                Model("Character/" + asset);
            }
            foreach (string asset in Build.DataValues("AssetName", "Data/Common/PetItemData"))
            {
                Model("Pet/" + asset);
            }
        }

        /// <summary>
        /// A character or pet model: an Animator on the root and a Renderer below it.
        /// </summary>
        static void Model(string path)
        {
            GameObject prefab = Build.Prefab(path, typeof(Animator));
            Build.Add<Renderer>(Build.Child(prefab, "Mesh"));
        }

        public static void Load()
        {
            GameObject screens = Build.Root("ScreenManager");
            Build.Add<ScreenManager>(screens, s =>
            {
                s.startState = "MainMenuPanel";
                foreach (string name in Menus)
                {
                    GameObject panel = Build.Child(screens, name);
                    Build.Add<Animator>(panel);
                    if (name == "ShopPanel")
                    {
                        AdShop(panel);
                    }
                    panel.SetActive(false);
                    s.panels.Add(panel);
                }
            });

            GameObject models = Build.Root("UIModelManager");
            string[] modelNames = { UIModelManager.BookItems, UIModelManager.OpenBook, UIModelManager.CharacterModel, UIModelManager.PetModel };
            UIModelManager.ModelItem[] modelItems = Array.ConvertAll(modelNames, name => new UIModelManager.ModelItem { name = name, root = Build.Child(models, name) });
            Build.Add<UIModelManager>(models, m => m.modelItemArray = modelItems);

            GameObject effects = Build.Root("EffectManager");
            Build.Add<EffectManager>(effects, e =>
            {
                e.effects.Add(Build.Child(effects, "CurrentLevelNodePoint"));
                e.effects.Add(Build.Child(effects, "UnlockLevelNodePoint"));
            });

            GameObject menu = Build.Root("MainMenu");
            GameObject eventSystem = Build.Child(menu, "EventSystem");
            MainMenuViewModel mainMenu = View<MainMenuViewModel>(menu);
            ChapterViewModel chapter = View<ChapterViewModel>(menu);
            ChapterScrollHelper chapterScroll = View<ChapterScrollHelper>(menu);
            ChapterBooks(Scroll(chapterScroll.gameObject));
            chapterScroll.scrollSnap = Build.Add<HorizontalScrollSnap>(chapterScroll.gameObject);
            LevelNodeViewModel levelNode = View<LevelNodeViewModel>(menu);
            EndlessLevelViewModel endless = View<EndlessLevelViewModel>(menu);
            SelectedPageViewModel selectedPage = View<SelectedPageViewModel>(menu);
            PageRewardPreviewViewModel rewardPreview = View<PageRewardPreviewViewModel>(menu);
            CardStoryViewModel cardStory = View<CardStoryViewModel>(menu);
            DirectorController director = View<DirectorController>(menu);
            director.controllerPoint = Build.Child(director.gameObject, "ControllerPoint").transform;
            director.stage = Build.Add<StageController>(Build.Child(director.gameObject, "Stage"), s =>
            {
                s.animator = Build.Add<Animator>(s.gameObject);
                s.stageParent = s.transform;
            });
            director.camera = Build.Add<Camera>(director.gameObject);
            Stage(director);
            View<ShopViewModel>(menu);
            View<QuickPaymentViewModel>(menu);
            PetViewModel pet = View<PetViewModel>(menu);
            View<AvaterViewModel>(menu).pet = pet;
            View<PokedexViewModel>(menu);
            ItemInfoViewModel itemInfo = View<ItemInfoViewModel>(menu);
            View<GameSettingViewModel>(menu);
            View<RankViewModel>(menu);
            View<GooglePlayViewModel>(menu);
            View<DailyRewardViewModel>(menu);
            View<DailyMissionsViewModel>(menu);
            View<DailyLevelViewModel>(menu);
            GachaboxViewModel gachabox = View<GachaboxViewModel>(menu);
            MonthlyViewModel monthly = View<MonthlyViewModel>(menu);
            gachabox.monthlyCard = monthly;
            monthly.gachabox = gachabox;
            View<SubscriptionViewModel>(menu);
            View<FreeRewardViewModel>(menu);
            View<FacebookViewModel>(menu);
            // The child gift offers OneRMBGiftBag, shop item 11 (its default shopID 12 is the father gift's).
            View<ChildGiftViewModel>(menu).shopID = 11;
            View<FatherGiftViewModel>(menu);
            View<CompensateGiftViewModel>(menu);
            ToastViewModel toast = View<ToastViewModel>(menu);
            View<NewCollectItemViewModel>(menu);
            View<AdvertisementViewModel>(menu);
            View<RedPointManager>(menu);
            View<LanguageController>(menu).belverioLanguages = new[] { Language.ENU, Language.CHS };
            View<LocalizationDebug>(menu);
            FlipBookGuide flipBookGuide = View<FlipBookGuide>(menu);
            flipBookGuide.animator = Build.Add<Animator>(flipBookGuide.gameObject);
            flipBookGuide.content = Build.Child(flipBookGuide.gameObject, "Hand");
            flipBookGuide.duration = 5;
            // The first level of the second page: the hand shows how to turn to it.
            flipBookGuide.targetLevelID = 3;
            VerticalScrollInitPosition levelNodeScroll = View<VerticalScrollInitPosition>(menu);
            Scroll(levelNodeScroll.gameObject);
            StoryItemScrollController storyScroll = View<StoryItemScrollController>(menu);
            storyScroll.scrollRect = Scroll(storyScroll.gameObject);
            StoryCards(storyScroll.scrollRect);
            HorizontalItemScrollController avaterScroll = View<HorizontalItemScrollController>(menu);
            avaterScroll.scrollRect = Scroll(avaterScroll.gameObject);
            avaterScroll.scrollSnap = Build.Add<HorizontalScrollSnap>(avaterScroll.gameObject);
            CustomizationController character = View<CustomizationController>(menu);
            character.roleMenu = true;
            character.modelParent = character.transform;
            Audio(menu);
            CharacterGot(menu);
            GameObject avatarImage = Build.Child(menu, "AsyncImageDownload");
            Build.Add<AsyncImageDownload>(avatarImage, a => a.targetImage = Build.Add<Image>(avatarImage));

            OpenBook(modelItems[1].root, levelNode, endless);

            GameObject instances = Build.Root("InstanceManager");
            Build.Add<InstanceManager>(instances, i =>
            {
                i.eventSystem = eventSystem;
                i.mainMenu = mainMenu;
                i.chapterViewModel = chapter;
                i.levelNode = levelNode;
                i.endlessViewModel = endless;
                i.selectedPage = selectedPage;
                i.rewardPreview = rewardPreview;
                i.cardStory = cardStory;
                i.itemInfo = itemInfo;
                i.toast = toast;
                i.petViewmodel = pet;
                i.customizationController = character;
                i.flipBookGuide = flipBookGuide;
                i.levelNodeScrollPosition = levelNodeScroll;
                i.storyScrollController = storyScroll;
                i.avaterScrollController = avaterScroll;
            });

            GameObject boxes = StartScene.MessageBoxes(MessageBoxes);
            GameObject debug = DebugWindows(screens, boxes);
            Build.Wake(screens, models, effects, StartScene.MaterialManager(), boxes, instances, menu, debug);
        }

        /// <summary>
        /// The 3D book of the level pages: its cover opens and closes (OpenBookController), its pages
        /// turn (BookController). Their animator states are played by AnimatorStates.
        /// </summary>
        static void OpenBook(GameObject root, LevelNodeViewModel levelNode, EndlessLevelViewModel endless)
        {
            GameObject book = Build.Child(root, "Book");
            Animator bookAnimator = Build.Add<Animator>(book);
            Build.Add<AnimatorStates>(book).On("OpenPage", "Next", 0.5f).On("ClosePage", "Previous", 0.5f, "Idle");
            AnimatorStateController bookStates = Build.Add<AnimatorStateController>(book);
            Build.Add<Camera>(book);
            Build.Add<SnapShotEffect>(book);
            Build.Add<BookController>(book, b =>
            {
                b.bookAnimator = bookAnimator;
                b.bookAnimatorStateController = bookStates;
                b.pageUI = Build.Add<RectTransform>(Build.Child(book, "PageUI"));
                b.endlessPageUI = Build.Add<RectTransform>(Build.Child(book, "EndlessPageUI"));
                b.pageCanvas = Build.Add<Canvas>(b.pageUI.gameObject);
                b.meshCamera = book.GetComponent<Camera>();
                b.meshMinNode = Build.Child(book, "MeshMin").transform;
                b.meshMaxNode = Build.Child(book, "MeshMax").transform;
                b.blankTexture = new Texture();
                b.pageA = new BookController.Page { renderer = Build.Add<Renderer>(Build.Child(book, "PageA"), r => r.sharedMaterial = new Material()) };
                b.pageB = new BookController.Page { renderer = Build.Add<Renderer>(Build.Child(book, "PageB"), r => r.sharedMaterial = new Material()) };
            });

            GameObject cover = Build.Child(root, "Cover");
            Animator coverAnimator = Build.Add<Animator>(cover);
            Build.Add<AnimatorStates>(cover).On("Show", "Showing", 0.5f, "Shown").On("Close", "Close", 0.5f, "Idle");
            Build.Add<OpenBookController>(cover, o =>
            {
                o.anim = coverAnimator;
                o.bookAnimator = bookAnimator;
                o.stateController = Build.Add<AnimatorStateController>(cover);
                o.closeMaxWaitTime = 1;
            });
            Build.Add<BookControllerRegister>(book, r =>
            {
                r.levelNode = levelNode;
                r.endlessNode = endless;
            });
        }

        /// <summary>
        /// The chapter carousel: one book per chapter (endless first), bound to ChapterViewModel's list. A book's
        /// UnlockEvent plays its unlock animation, whose end runs the chapter's UnlockedCommand.
        /// </summary>
        static void ChapterBooks(ScrollRect carousel)
        {
            GameObject go = carousel.gameObject;
            Build.Add<DataContext>(go, d => d.sourceName = "ChapterViewModel");
            ContainerPreprocess books = Build.Add<ContainerPreprocess>(go, p => p.items = new List<GameObject>());
            foreach (string chapter in Build.DataValues("ChapterID", "Data/Common/EndlessLevelData", "Data/Common/LevelData"))
            {
                GameObject book = Build.Child(carousel.content.gameObject, "Book" + chapter);
                Build.Add<DataContext>(book);
                Build.Add<Animator>(book);
                Build.Add<AnimatorStates>(book).On("Unlock", "Unlock", 1, "UnlockEnd");
                Build.Add<AnimatorBinder>(book, a =>
                {
                    a.sourcePath = "UnlockEvent";
                    a.parameterType = AnimatorBinder.ParameterType.Trigger;
                    a.parameterName = "Unlock";
                });
                Build.Add<AnimationStateCallBack>(book, a => a.stateTag = "UnlockEnd");
                Build.Add<AnimatorCallBackBinder>(book, a => a.startEventSourcePath = "UnlockedCommand");
                books.items.Add(book);
            }
            Build.Add<ConstantContainerControlBinder>(go, c =>
            {
                c.sourcePath = "LevelChapterList";
                c.container = carousel.content;
            });
        }

        /// <summary>
        /// The shop's ad tab: a view per AdHintItemList item, whose ad icon binds EnableAdIcon, the getter that
        /// lets the item's BuyCommand run.
        /// </summary>
        static void AdShop(GameObject shop)
        {
            GameObject list = Build.Child(shop, "AdShop");
            Build.Add<DataContext>(list, d => d.sourceName = "ShopViewModel");
            GameObject item = EngineHost.CreatePrefab("AdShopItem");
            Build.Add<DataContext>(item);
            Build.Add<BoolValueBinder>(item, b =>
            {
                b.sourcePath = "EnableAdIcon";
                b.trueTargets = new[] { Build.Child(item, "AdIcon") };
            });
            Build.Add<ContainerControlBinder>(list, c =>
            {
                c.sourcePath = "AdHintItemList";
                c.itemPrefab = item;
                c.container = list.transform;
            });
        }

        static ScrollRect Scroll(GameObject go)
        {
            RectTransform viewport = Build.Add<RectTransform>(go);
            return Build.Add<ScrollRect>(go, s =>
            {
                s.viewport = viewport;
                s.content = Build.Add<RectTransform>(Build.Child(go, "Content"));
            });
        }

        /// <summary>
        /// The story stage: a stage prefab per script, whose build animation plays when it is placed; the stage
        /// points the actors stand on; an actor prefab per name, whose Enter trigger plays on into Idle.
        /// </summary>
        static void Stage(DirectorController director)
        {
            const string cards = "Data/Common/CardItemData";
            StageController stage = director.stage;
            stage.stageList = Prefabs(Build.DataValues("StagePrefabName", cards), go => Build.Add<AnimatorStates>(go).Default("Build", 1));
            stage.positionList = Build.DataValues("Position", cards).Select(name => Build.Child(stage.gameObject, name).transform).ToArray();
            director.actorPrefabs = Prefabs(Build.DataValues("PrefabName", cards), go =>
            {
                Build.Add<AnimatorStates>(go).On("Enter", "Enter", 1, "Idle");
                Build.Add<ActorController>(go, a => a.animator = go.GetComponent<Animator>());
            });
        }

        /// <summary>
        /// The story cards in the story scroll, one per CurrentStoryList item. A card's FadeEffectBinder binds its
        /// fade event, play flag, side and card slot; a tap on its button reveals the card and calls the card's actor in.
        /// </summary>
        static void StoryCards(ScrollRect scroll)
        {
            Build.Add<DataContext>(scroll.gameObject, d => d.sourceName = "CardStoryViewModel");
            GameObject card = EngineHost.CreatePrefab("StoryCard");
            Build.Add<RectTransform>(card);
            Build.Add<DataContext>(card);
            Build.Add<FadeEffectBinder>(card, f =>
            {
                f.triggerPath = "BeginFadeEvent";
                f.emptyParth = "IsEmpty";
                f.isPlayPath = "IsPlay";
                f.leftComposePath = "IsLeftCompose";
                f.SlotPath = "SlotItem";
                // One card face for either side.
                f.rightItem = f.leftItem;
                Build.Fill(f, card);
            });
            Build.Add<ContainerControlBinder>(scroll.gameObject, c =>
            {
                c.sourcePath = "CurrentStoryList";
                c.itemPrefab = card;
                c.container = scroll.content;
            });
        }

        static GameObject[] Prefabs(IEnumerable<string> names, Action<GameObject> setup)
        {
            return names.Select(name =>
            {
                GameObject go = EngineHost.CreatePrefab(name);
                Build.Add<Animator>(go);
                setup(go);
                return go;
            }).ToArray();
        }

        /// <summary>
        /// The menu's sounds, one child per AudioName, and its music.
        /// </summary>
        static void Audio(GameObject menu)
        {
            GameObject audio = Build.Child(menu, "GameAudioManager");
            var sounds = Enum.GetNames(typeof(AudioName)).Select(name => Build.Add<AudioSource>(Build.Child(audio, name))).ToList();
            Build.Add<GameAudioManager>(audio, a =>
            {
                a.baseAudioPrefab = EngineHost.CreatePrefab("Sound");
                Build.Add<AudioSource>(a.baseAudioPrefab);
                a.loopBgm = sounds.First(s => s.name == "MainMenu_BGM");
                a.loopBgm.clip = new AudioClip { name = "MainMenu_BGM" };
            });
        }

        /// <summary>
        /// The panel that shows a character just obtained: the model scales in over a mask, the card animations
        /// play, then it waits (IdleState) for its close button.
        /// </summary>
        static void CharacterGot(GameObject menu)
        {
            GameObject go = Build.Child(menu, "CharacterGotController");
            GameObject panel = Build.Child(go, "Panel");
            panel.SetActive(false);
            Build.Add<CharacterGotController>(go, c =>
            {
                c.panelRoot = panel;
                c.characterNameText = Build.Add<Text>(Build.Child(panel, "Name"));
                c.mask = Build.Add<Image>(Build.Child(panel, "Mask"));
                c.characterParent = Build.Child(go, "Character").transform;
                c.rotateCurve = new AnimationCurve();
                c.maskAlphaCurve = new AnimationCurve();
                c.characterScaleInDuration = 0.5f;
                c.fadeOutDuration = 0.5f;
                c.currentScaleConfig = new InGameCardController.ScaleConfig { duration = 0.5f, animator = Build.Add<Animator>(Build.Child(panel, "Card")), nextStateName = "AlphaFadeState" };
                c.alphaFadeConfig = new InGameCardController.AlphaFadeConfig { duration = 0.5f, animator = Build.Add<Animator>(Build.Child(panel, "Light")), nextStateName = "IdleState" };
            });
        }

        /// <summary>
        /// The IMGUI debug windows of a debug build (their buttons: `gui LABEL`). MenuDebug drives a ScreenManagerEx
        /// over the same menus (its states) and message boxes (its panels); ImageEffectDebug the menu camera's ripple.
        /// </summary>
        static GameObject DebugWindows(GameObject screens, GameObject boxes)
        {
            GameObject debug = Build.Root("Debug");
            Build.Add<ScreenManagerEx>(debug, s =>
            {
                foreach (Transform menu in screens.transform)
                {
                    s.screenStates.Add(menu.gameObject);
                }
                foreach (Transform box in boxes.transform)
                {
                    s.panels.Add(box.gameObject);
                }
            });
            Build.Add<MenuDebug>(debug);
            Build.Add<SystemUtilityDebug>(debug);
            Build.Add<Gravity.Platform.SocialControllerDebug>(debug);
            Build.Add<BookControllerDebug>(debug);
            Build.Add<ImageEffectDebug>(debug);
            GameObject camera = Build.Child(debug, "Main Camera");
            Build.Add<Camera>(camera);
            Build.Add<RippleEffect>(camera);
            return debug;
        }

        static T View<T>(GameObject parent) where T : Component
        {
            return Build.Add<T>(Build.Child(parent, typeof(T).Name));
        }
    }
}
