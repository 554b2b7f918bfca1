/*
 * Builds the first scene in code. It adds a Network object with the binding, local-server,
 * connection, session, encryption and analytics components, then a screen manager, a camera,
 * materials, scene-change effects and message boxes. Under an inactive Startup object it builds
 * the StartupController, whose workers are listed in order: document check, login, intro, splash
 * and loading MainMenu. A SplashSceneController is given Startup and is woken with the other
 * roots. The intro and splash builders publish the intro Text components, the start button and its
 * waiting text through static properties, which Program.Start polls each frame to print the story
 * and press start.
 */
using System.Collections.Generic;
using Gravity.DataBinding;
using Gravity.DOB;
using UnityEngine;
using UnityEngine.UI;

namespace Play
{
    /// <summary>
    /// The first scene: logo, start tasks (save check, login, intro, press-start splash) and the
    /// move to the main menu.
    /// </summary>
    public static class StartScene
    {
        /// <summary>
        /// The panel name handed both to MessageBoxes, which creates the panel, and to
        /// VerifyGameDoc, so the document check prompts with that panel.
        /// </summary>
        public const string MessageBoxYesNo = "MessageBoxYesNoPanel";

        /// <summary>
        /// The splash's start button and the text shown when it waits for a press.
        /// </summary>
        public static Button StartButton { get; private set; }
        /// <summary>
        /// Assigned by Splash and created inactive; Program.Start presses StartButton on the first
        /// frame this object is active.
        /// </summary>
        public static GameObject StartText { get; private set; }

        /// <summary>
        /// The intro story's two lines of text.
        /// </summary>
        public static Text IntroA { get; private set; }
        /// <summary>
        /// Assigned when Load builds the intro; both are null before Load has run.
        /// </summary>
        public static Text IntroB { get; private set; }

        public static void Load()
        {
            // Kept across scenes (ServerManager's Awake): binding sources, local server, connection,
            // save encryption with the host's own secrets, analytics.
            GameObject network = Build.Root("Network");
            Build.Add<BindingManager>(network);
            Build.Add<ServerManager>(network, s => Build.Set(s, "serverMode", ServerMode.LocalServer));
            Build.Add<ConnectionController>(network);
            Build.Add<SessionController>(network);
            Build.Add<EncryptionService>(network, e =>
            {
                e.password = "play-host-password";
                e.passwordSalt = "play-host-salt";
                e.ivPassword = "play-host-iv";
                e.ivSalt = "play-host-iv-salt";
                e.uidSalt = "play-host-uid";
                e.keySize = 32;
                e.ivSize = 16;
            });
            Build.Add<AnalyticsManager>(network);

            GameObject screens = Build.Root("ScreenManager");
            Build.Add<ScreenManager>(screens);

            GameObject camera = Build.Root("Main Camera");
            Build.Add<Camera>(camera);
            Build.Add<RippleEffect>(camera);
            // Each builder returns its root object, so it can be woken together with the others at
            // the end of Load.
            GameObject materials = MaterialManager();
            GameObject sceneChange = SceneChange();
            GameObject messageBoxes = MessageBoxes(MessageBoxYesNo);

            GameObject startup = Build.Root("Startup");
            GameObject loadMainMenu = Build.Child(startup, "LoadMainMenu");
            // The MainMenu loading task is created first because GameLogin is given a reference to
            // it, although it comes last in the startup order.
            SceneLoadingTask loading = Build.Add<SceneLoadingTask>(loadMainMenu, t => t.sceneName = "MainMenu");
            GameObject verifyDoc = Build.Child(startup, "VerifyDoc");
            Build.Add<VerifyGameDoc>(verifyDoc, v => v.messageBoxName = MessageBoxYesNo);
            GameObject login = Build.Child(startup, "Login");
            Build.Add<GameLogin>(login, l =>
            {
                l.loadingTask = loading;
                l.store = Build.Child(login, "Store");
                l.defaultServer = "127.0.0.1";
            });
            GameObject intro = Build.Child(startup, "Intro");
            IntroCartoonController introCartoon = Intro(intro);
            GameObject splash = Build.Child(startup, "Splash");
            Splash(splash, introCartoon);
            Build.Add<StartupController>(startup, s =>
            {
                s.flexibleWorker = Build.Child(startup, "FlexibleWorker");
                s.cnVersionWorker = Build.Child(startup, "CnVersionWorker");
                // The order of this array is the order of the task configs: document check, login,
                // intro, splash, then loading MainMenu.
                foreach (GameObject worker in new[] { verifyDoc, login, intro, splash, loadMainMenu })
                {
                    s.configs.Add(new StartupController.TaskConfig { worker = worker });
                }
            });

            GameObject splashScene = Build.Root("SplashScene");
            Build.Add<SplashSceneController>(splashScene, s =>
            {
                s.startUp = startup;
                // A single action of duration 1, limited to the Test platform type.
                s.actions = new[]
                {
                    new SplashSceneController.Action { duration = 1, platformFilter = Gravity.Platform.PlatformType.Test, stringValue = "Belverio" }
                };
            });

            // Startup stays inactive: the splash scene wakes it when its logo time is over.
            Build.Wake(network, screens, camera, materials, sceneChange, messageBoxes, splashScene);
        }

        /// <summary>
        /// The book and shadow materials, one per MaterialName in the chapter data.
        /// </summary>
        public static GameObject MaterialManager()
        {
            GameObject go = Build.Root("ModelMaterialManager");
            var list = new List<Material>();
            // One Material per value read from the MaterialName data of both level tables; each
            // Material has only its name set.
            foreach (string name in Build.DataValues("MaterialName", "Data/Common/LevelData", "Data/Common/EndlessLevelData"))
            {
                list.Add(new Material { name = name });
            }
            Build.Add<ModelMaterialManager>(go, m => m.materialItemArray = list.ToArray());
            return go;
        }

        /// <summary>
        /// Scene fades: a full-screen mask, the flying card and the effect camera.
        /// </summary>
        static GameObject SceneChange()
        {
            GameObject go = Build.Root("SceneChangeController");
            GameObject mask = Build.Child(go, "Mask");
            GameObject card = Build.Child(go, "Card");
            GameObject fxCamera = Build.Child(go, "FxCamera");
            // The mask image, the card's RectTransform and the effect camera object are all
            // created inside the configure callback, with 0.3 for the card flight and both fades.
            Build.Add<SceneChangeController>(go, s =>
            {
                s.maskImage = Build.Add<Image>(mask);
                s.card = Build.Add<RectTransform>(card);
                Build.Add<Image>(card);
                s.fxCamera = fxCamera;
                s.cardFlyDuration = 0.3f;
                s.fadeInDuration = 0.3f;
                s.fadeOutDuration = 0.3f;
                s.disableMaskPoint = 0.1f;
            });
            Build.Add<Camera>(fxCamera);
            // The mask, card and effect camera are switched off after being assigned, so none of
            // them is shown when the controller wakes.
            mask.SetActive(false);
            card.SetActive(false);
            fxCamera.SetActive(false);
            return go;
        }

        /// <summary>
        /// A MessageBoxManager with one panel per name, each with the DataContext its buttons bind to.
        /// </summary>
        public static GameObject MessageBoxes(params string[] names)
        {
            GameObject go = Build.Root("MessageBoxManager");
            var panels = new List<GameObject>();
            foreach (string name in names)
            {
                // Each panel is named after its message-box name and gets its own DataContext, and
                // the manager receives the panels in the order the names were given.
                GameObject panel = Build.Child(go, name);
                Build.Add<DataContext>(panel);
                panels.Add(panel);
            }
            Build.Add<MessageBoxManager>(go, m => m.messageBoxList = panels.ToArray());
            return go;
        }

        static IntroCartoonController Intro(GameObject go)
        {
            GameObject root = Build.Child(go, "Background");
            // The Animator and the two Text components are created inside the configure callback,
            // and the texts are also stored in IntroA and IntroB for the host to poll.
            return Build.Add<IntroCartoonController>(go, i =>
            {
                i.rootNode = root;
                i.bgAnimator = Build.Add<Animator>(root);
                i.content = IntroA = Build.Add<Text>(Build.Child(root, "ContentA"));
                i.contentB = IntroB = Build.Add<Text>(Build.Child(root, "ContentB"));
                i.bgFadeInDuration = 1;
                i.textFadeInDuration = 0.5f;
                i.textViewTime = 1;
                i.viewDuration = 1;
                i.bgFadeOutDuration = 1;
                // The texts fade from transparent white to opaque white.
                i.startColor = new Color(1, 1, 1, 0);
                i.endColor = Color.white;
                // The background starts inactive, and the intro controller is given it as
                // rootNode.
                root.SetActive(false);
            });
        }

        /// <summary>
        /// The press-start splash: the book, the player's character on it, and the start button,
        /// whose onClick is wired to StartGame as the inspector would.
        /// </summary>
        static void Splash(GameObject go, IntroCartoonController introCartoon)
        {
            SplashCartoonViewModel viewModel = Build.Add<SplashCartoonViewModel>(go);
            GameObject book = Build.Child(go, "Book");
            GameObject shadow = Build.Child(go, "Shadow");
            GameObject character = Build.Child(go, "Character");
            GameObject button = Build.Child(go, "StartButton");
            StartText = Build.Child(button, "StartText");
            // The start text starts inactive, so Program.Start does not press the button before
            // the splash shows it.
            StartText.SetActive(false);
            Build.Add<SplashCartoonController>(go, s =>
            {
                s.splashCartoon = viewModel;
                s.introCartoon = introCartoon;
                s.fxGroup = Build.Child(go, "Fx");
                s.bookRenderContoller = Build.Add<BookModelMaterial>(book);
                // modelRender is set by name through Build.Set on both the book and the shadow,
                // each getting a Renderer on its own object.
                Build.Set(s.bookRenderContoller, "modelRender", Build.Add<Renderer>(book));
                s.shadowMaterial = Build.Add<ShadowMaterial>(shadow);
                Build.Set(s.shadowMaterial, "modelRender", Build.Add<Renderer>(shadow));
                s.character = Build.Add<CustomizationController>(character, c =>
                {
                    c.roleMenu = true;
                    c.modelParent = Build.Child(character, "Model").transform;
                });
                s.startButton = StartButton = Build.Add<Button>(button);
                // Wiring onClick to StartGame here does what an inspector link would, so invoking
                // the button starts the game.
                s.startButton.onClick.AddListener(s.StartGame);
                s.startText = StartText;
                // Six animation configs are created, each with an empty object array, so none of
                // them is null and none animates any object.
                s.configs = new SplashCartoonController.AnimationConfig[6];
                for (int i = 0; i < s.configs.Length; i++)
                {
                    s.configs[i] = new SplashCartoonController.AnimationConfig { gameObjects = new GameObject[0] };
                }
                s.rotateDuration = 1;
                s.playerPopDuration = 0.5f;
                s.playerNormalDuration = 0.5f;
                s.buttonClickDuration = 0.5f;
                s.clickStartDuration = 0.5f;
                s.showBookDuration = 1;
            });
        }
    }
}
