// The start: does the Unity player's part and the scene files' part. It loads GameConfig from
// Resources, registers the scene builder (each scene's installers, its root components, and the
// scene components that others inject, bound as a scene's ZenjectBinding would), loads the first
// scene and runs frames until the game quits.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Zenject;

public static class Program
{
    public static GameConfig Config { get; private set; }

    public static int Main(string[] args)
    {
        Boot(args.Length > 0 ? args[0] : null);
        Player.Run();
        return 0;
    }

    /// <summary>
    /// Starts the game as the player would: the first scene (Initialize) is built and its objects
    /// awake; frames are left to the caller. `server` replaces GameConfig.DefaultServer when given.
    /// </summary>
    public static void Boot(string server = null)
    {
        Config = Resources.Load<GameConfig>("GameConfig");
        if (!string.IsNullOrEmpty(server))
        {
            Config.DefaultServer = server;
        }
        SceneManager.SceneBuilder = BuildScene;
        SceneManager.LoadScene(Config.Scenes[GameEnums.Scenes.Initialize]);
    }

    private static GameEnums.Scenes SceneOf(string name)
    {
        // Several keys name one scene (ImageList and ImagesMenu are both "ImagesMenu"): the key spelled
        // like the scene wins, so the ImagesMenu scene is built as such.
        return Config.Scenes.Where(s => s.Value == name).OrderBy(s => s.Key.ToString() == name ? 0 : 1).First().Key;
    }

    private static void BuildScene(string name)
    {
        var scene = SceneOf(name);
        using (Player.DeferAwake())
        {
            var contextObject = new GameObject("SceneContext");
            var context = contextObject.AddComponent<SceneContext>();
            var configInstaller = ScriptableObject.CreateInstance<GameConfigInstaller>();
            configInstaller.GameConfig = Config;
            context.ScriptableObjectInstallers.Add(configInstaller);

            var installers = new List<Type>
            {
                typeof(GlobalInstaller), typeof(FirebaseInstaller), typeof(AnalyticsInstaller),
                typeof(AudioInstaller), typeof(FileManagerInstaller),
            };
            // InitializeInstaller binds IAPManager itself; the banners need IAPInstaller's signals. Ads are
            // set up after Initialize, once the saved subscriptions have loaded.
            if (scene == GameEnums.Scenes.Initialize)
            {
                installers.Add(typeof(InitializeInstaller));
            }
            else
            {
                installers.AddRange(new[] { typeof(AdsInstaller), typeof(IAPInstaller), typeof(BannersInstaller), typeof(ImageListInstaller) });
            }
            if (scene == GameEnums.Scenes.Compose)
            {
                installers.Add(typeof(ViewerInstaller));
            }
            foreach (var type in installers)
            {
                context.Installers.Add((MonoInstaller)contextObject.AddComponent(type));
            }

            var cameraObject = new GameObject("Main Camera");
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0, 0, -10);
            var camera = cameraObject.AddComponent<Camera>();
            camera.orthographic = true;
            var bound = new List<Component> { cameraObject.AddComponent<SuperBlurFast>() };
            new GameObject("EventSystem").AddComponent<EventSystem>();

            switch (scene)
            {
                case GameEnums.Scenes.Initialize:
                    // Back while loading quits; the menu quits through its own back action (two presses),
                    // so this one-press quitter sits here, where no panel holds the back key.
                    Root<UIPressBackToQuit>();
                    break;
                case GameEnums.Scenes.ImagesMenu:
                    bound.Add(SceneList(Root<UIImageList>(), null, true));
                    bound.Add(Root<UIImagesMenu>());
                    bound.Add(Root<UISharingMenu>());
                    break;
                case GameEnums.Scenes.Compose:
                    bound.Add(cameraObject.AddComponent<CameraManager>());
                    foreach (var type in new[] { typeof(UIViewerMenu), typeof(UISymbolsPanel), typeof(UISharingMenu),
                        typeof(UIMusicMenu), typeof(UITutorialMenu), typeof(UIZoomingPanel), typeof(ScreenshotCamera),
                        typeof(VideoCamera) })
                    {
                        bound.Add(new GameObject(type.Name).AddComponent(type));
                    }
                    // A scene file points the symbol item's pressed-background scale tween at that background.
                    var symbolItem = GetField(GetField(bound.OfType<UISymbolsPanel>().Single(), "_symbolPage"), "_baseSymbolItem");
                    SetField(GetField(symbolItem, "_pressedBackgroundScaleTweener"), "_obj", ((Component)GetField(symbolItem, "_pressedBackground")).transform);
                    // A scene file nests the music menu's badge text and unlock-all button in panels of their
                    // own (the menu hides those parents), the track rows under the list's content, and the
                    // row template's play and pause buttons in its controller group.
                    var music = bound.OfType<UIMusicMenu>().Single();
                    Nest((Component)GetField(music, "_unlockedCountText"), "UnlockedBadge");
                    Nest((Component)GetField(music, "_openAllButton"), "OpenAllPanel");
                    SetField(music, "_buttonTweeners", new UICanvasAlphaTween[0]);
                    // The unlock reveal rests on its hidden page (1) until a track unlocks.
                    ((UnityEngine.UI.Extensions.ScrollSnapBase)GetField(music, "_scrollSnapUnlocked")).StartingScreen = 1;
                    var trackList = (UnityEngine.UI.ScrollRect)GetField(music, "_scrollRect");
                    trackList.content = (RectTransform)new GameObject("Content", typeof(RectTransform)).transform;
                    trackList.content.SetParent(trackList.transform, false);
                    var track = (Component)GetField(music, "_baseItem");
                    var controls = (RectTransform)new GameObject("ControllerButtons", typeof(RectTransform)).transform;
                    controls.SetParent(track.transform, false);
                    ((Component)GetField(track, "_playButton")).transform.SetParent(controls, false);
                    ((Component)GetField(track, "_pauseButton")).transform.SetParent(controls, false);
                    SetField(track, "_controllerButtons", controls);
                    // A scene file sets which booster each button stands for.
                    var magic = Root<UIMagicItem>();
                    SetField(magic, "_magicItem", GameEnums.Symboltems.MagicWard);
                    var allIn = Root<UIMagicAllInItem>();
                    SetField(allIn, "_magicItem", GameEnums.Symboltems.AllIn);
                    // The booster buttons sit in a panel whose layout they rebuild when they resize.
                    var magicPanel = new GameObject("UIMagicItems").transform;
                    magic.transform.SetParent(magicPanel);
                    allIn.transform.SetParent(magicPanel);
                    // A scene file holds the finish animations (confetti) that ResultManager picks from.
                    var results = Root<ResultManager>();
                    var confetti = new GameObject("Confetti").AddComponent<ResultAnimator>();
                    confetti.transform.SetParent(results.transform);
                    confetti._sound = GameEnums.Sounds.Applause;
                    SetField(results, "_animators", new[] { confetti });
                    // The space kept for the ad banner sits on a canvas; its background hides while the
                    // paywall shows.
                    var adSpace = Root<UIAdsBanner>();
                    adSpace.transform.SetParent(new GameObject("Canvas", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler)).transform, false);
                    SetField(adSpace, "_hideImageIfPaidBannerView", true);
                    // ... and the tutorial menu's hint pages: one before the first step and one after each.
                    // A step's page holds its caption, laid out from the left and mirrored for right-to-left
                    // languages (the font component mirrors its alignment).
                    var hints = (UnityEngine.UI.Extensions.ScrollSnapBase)GetField(GameObject.Find("UITutorialMenu").GetComponent<UITutorialMenu>(), "_scrollSnap");
                    var hintPages = new GameObject("Pages", typeof(RectTransform)).transform;
                    hintPages.SetParent(hints.transform, false);
                    hints.GetComponent<UnityEngine.UI.ScrollRect>().content = (RectTransform)hintPages;
                    for (int i = 0; i <= Config.TutorialActions.Count; i++)
                    {
                        var page = new GameObject("Hint" + i, typeof(RectTransform)).transform;
                        page.SetParent(hintPages, false);
                        if (i < Config.TutorialActions.Count && Enum.TryParse("Tutorial" + Config.TutorialActions[i], true, out GameEnums.LocalizationKey key))
                        {
                            var caption = new GameObject("Caption", typeof(RectTransform), typeof(UnityEngine.UI.Text));
                            caption.transform.SetParent(page, false);
                            var rect = (RectTransform)caption.transform;
                            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 0.5f);
                            caption.GetComponent<UnityEngine.UI.Text>().alignment = TextAnchor.MiddleLeft;
                            var localized = caption.AddComponent<UILocalizationText>();
                            SetField(localized, "_key", key);
                            SetField(localized, "_alignment", false);
                            caption.AddComponent<UILocalizationPivot>();
                            caption.AddComponent<UILocalizationFont>();
                        }
                    }
                    break;
                default:
                    var mainMenu = Root<UIMainMenu>();
                    bound.Add(mainMenu);
                    // A scene file sets which list each menu strip is; one item template per item type
                    // is saved active (it becomes the shared template), the other inactive.
                    bound.Add(SceneList((Component)GetField(mainMenu, "_imageList"), GameEnums.ImageListMode.WorkHistory, true));
                    bound.Add(SceneList((Component)GetField(mainMenu, "_newImageList"), GameEnums.ImageListMode.NewImages, false));
                    // ... and gives the category list a category tile template (its field is typed as a collection tile).
                    var categories = (Component)GetField(mainMenu, "_categoryList");
                    var collectionTile = (Component)GetField(categories, "_baseItem");
                    var categoryTile = new GameObject("_baseItem").AddComponent<UICategoryItem>();
                    categoryTile.transform.SetParent(collectionTile.transform.parent, false);
                    UnityEngine.Object.DestroyImmediate(collectionTile.gameObject);
                    SetField(categories, "_baseItem", categoryTile);
                    bound.Add(SceneList(categories, GameEnums.ImageListMode.Categories, true));
                    SceneList((Component)GetField(mainMenu, "_collectionList"), GameEnums.ImageListMode.Collections, false);
                    // The menu's free-trial strip stays on screen when closed (the menu offers it only while
                    // it is shown; it hides itself for subscribers).
                    var topBanner = Root<UITopFreeTrialBanner>();
                    SetField(topBanner, "_disableIfClose", false);
                    // ... and sets which item its free-trial button buys, and its id for the analytics.
                    SetField(topBanner, "_freeKey", GameEnums.PaymentKeys.Free7Days);
                    SetField(topBanner, "_id", "top_free_trial_banner");
                    // Its snap rests on the closed page (1) until the offer opens.
                    ((UnityEngine.UI.Extensions.ScrollSnapBase)GetField(topBanner, "_scrollSnap")).StartingScreen = 1;
                    bound.Add(topBanner);
                    // The plans panel: one item per payment key, and its open button in a row of the menu
                    // (the row hides for subscribers); its snap rests on the closed page and its selector
                    // moves at a set speed.
                    var plans = Root<UIBottomBanner>();
                    ((UnityEngine.UI.Extensions.ScrollSnapBase)GetField(plans, "_scrollSnap")).StartingScreen = 1;
                    var plansRow = (GameObject)GetField(plans, "_rectInGroup");
                    plansRow.transform.SetParent(mainMenu.transform, false);
                    ((Component)GetField(plans, "_openButton")).transform.SetParent(plansRow.transform, false);
                    SetField(plans, "_selectorTweenerSpeed", 4f);
                    SetField(plans, "_id", "bottom_banner");
                    SetField(plans, "_items", Config.Payments.Keys.Select(key =>
                    {
                        var item = new UIBottomBanner.SubscriptionItem();
                        var button = new GameObject(key.ToString(), typeof(UnityEngine.UI.Image), typeof(UnityEngine.UI.Button));
                        button.transform.SetParent(plans.transform, false);
                        SetField(item, "_key", key);
                        SetField(item, "_button", button.GetComponent<UnityEngine.UI.Button>());
                        SetField(item, "_colorTweener", button.AddComponent<UIImageColorTween>());
                        var title = new GameObject("Title", typeof(UnityEngine.UI.Text));
                        title.transform.SetParent(button.transform, false);
                        SetField(item, "_titleText", title.GetComponent<UnityEngine.UI.Text>());
                        return item;
                    }).ToList());
                    bound.Add(plans);
                    // The settings panel sits in the menu; the scene binds it so its Initialize/Dispose run,
                    // and names each switch for its analytics event.
                    var settings = (Component)GetField(mainMenu, "_settingsMenu");
                    foreach (var toggler in new[] { "_vibrationRightToggler", "_vibrationWrongToggler", "_oneHandToggler", "_soundsToggler", "_musicsToggler" })
                    {
                        SetField(GetField(settings, toggler), "_itemId", toggler.Substring(1).Replace("Toggler", ""));
                    }
                    bound.Add(settings);
                    bound.Add(SceneList(Root<UIOurGamesList>(), GameEnums.ImageListMode.OurGames, true));
                    bound.Add(Root<UISharingMenu>());
                    break;
            }

            // A scene file gives the sharing menu its tweener lists (serialized, so never null in Unity),
            // starts its pages closed (the menu, the restart confirmation and the done page: 1 each), and
            // holds the restart confirmation in a row of its own, which the menu shows and hides.
            foreach (var sharing in bound.OfType<UISharingMenu>())
            {
                SetField(sharing, "_canvasTweeners", new UICanvasAlphaTween[0]);
                SetField(sharing, "_premiumColorTweeners", new List<UIImageColorTween>());
                foreach (var snap in new[] { "_scrollSnap", "_restartConfirmScrollSnap", "_okScrollSnap" })
                {
                    ((UnityEngine.UI.Extensions.ScrollSnapBase)GetField(sharing, snap)).StartingScreen = 1;
                }
                var restartRow = new GameObject("RestartRow");
                restartRow.transform.SetParent(sharing.transform, false);
                ((Component)GetField(sharing, "_restartConfirmScrollSnap")).transform.SetParent(restartRow.transform, false);
            }

            var binding = contextObject.AddComponent<ZenjectBinding>();
            binding.Components = bound.ToArray();
            // The scene binds its components' interfaces too, so their IInitializable/IDisposable run.
            binding.BindType = ZenjectBinding.BindTypes.AllInterfacesAndSelf;
            context.Run();
        }
    }

    private static T Root<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    // A list as a scene holds it: on a canvas (its items measure the canvas scaler's rect), its scroll
    // view, occlusion and infinite scroll sharing one content that the items go in, its list type on the list
    // and on its item template, and the template's tweens pointed at their own rects (the stand-in's
    // wiring stops short of that depth in the menu).
    private static Component SceneList(Component list, GameEnums.ImageListMode? mode, bool activeTemplate)
    {
        if (list.GetComponentInParent<UnityEngine.UI.CanvasScaler>() == null)
        {
            var canvas = new GameObject("Canvas", typeof(Canvas), typeof(UnityEngine.UI.CanvasScaler));
            var root = list.transform.root;
            root.SetParent(canvas.transform, false);
        }
        var content = (RectTransform)new GameObject("Content").transform;
        // A scroll view's content is anchored and pivoted at its top, where the items start.
        content.anchorMin = content.anchorMax = content.pivot = new Vector2(0.5f, 1f);
        var scrollView = (UnityEngine.UI.ScrollRect)GetField(list, "_scrollView");
        content.SetParent(scrollView.transform, false);
        foreach (var field in new[] { "_scrollView", "_scrollViewOcclusion", "_scrollViewInfinite" })
        {
            ((Component)GetField(list, field)).GetComponent<UnityEngine.UI.ScrollRect>().content = content;
        }
        var template = (Component)GetField(list, "_baseItem");
        if (mode.HasValue)
        {
            SetField(list, "_listType", mode.Value);
            SetField(template, "_listType", mode.Value);
        }
        foreach (var tween in template.GetComponentsInChildren<IUITweener>(true).OfType<Component>())
        {
            if ((tween is UIRectTransformTween<Vector2> || tween is UIRectTransformTween<Vector3>) && GetField(tween, "_obj") == null)
            {
                SetField(tween, "_obj", tween.transform);
            }
        }
        // A serialized array is never null in Unity: a list with no centring helpers holds an empty one.
        if (list is UIImageList && GetField(list, "_scrollRectEnsureVisible") == null)
        {
            SetField(list, "_scrollRectEnsureVisible", new ScrollRectEnsureVisible[0]);
        }
        // A thumbnail's picture carries the tweens that the viewer splash takes over when it opens.
        if (template is UIImageItem)
        {
            var image = ((Component)GetField(template, "_image")).gameObject;
            foreach (var tween in new Component[] { image.AddComponent<UIRectTransformTweenPositition>(), image.AddComponent<UIRectTransformTweenScale>() })
            {
                if (GetField(tween, "_obj") is Component wired)
                {
                    UnityEngine.Object.DestroyImmediate(wired.gameObject);
                }
                SetField(tween, "_obj", image.transform);
                SetField(tween, "_startOnAwake", false);
            }
        }
        template.gameObject.SetActive(activeTemplate);
        return list;
    }

    private static void Nest(Component component, string panel)
    {
        var parent = new GameObject(panel, typeof(RectTransform)).transform;
        parent.SetParent(component.transform.parent, false);
        component.transform.SetParent(parent, false);
    }

    private static System.Reflection.FieldInfo Field(object target, string field)
    {
        var type = target.GetType();
        System.Reflection.FieldInfo info;
        while ((info = type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)) == null)
        {
            type = type.BaseType;
        }
        return info;
    }

    /// <summary>A field of the object's class or of a base class, private ones too (the tests read through it).</summary>
    public static object GetField(object target, string field)
    {
        return Field(target, field).GetValue(target);
    }

    private static void SetField(object target, string field, object value)
    {
        Field(target, field).SetValue(target, value);
    }
}
