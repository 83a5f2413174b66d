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
        return Config.Scenes.First(s => s.Value == name).Key;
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
                typeof(GlobalInstaller), typeof(FirebaseInstaller), typeof(AnalyticsInstaller), typeof(AdsInstaller),
                typeof(AudioInstaller), typeof(FileManagerInstaller),
            };
            // InitializeInstaller binds IAPManager itself; the banners need IAPInstaller's signals.
            if (scene == GameEnums.Scenes.Initialize)
            {
                installers.Add(typeof(InitializeInstaller));
            }
            else
            {
                installers.AddRange(new[] { typeof(IAPInstaller), typeof(BannersInstaller), typeof(ImageListInstaller) });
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
                    break;
                case GameEnums.Scenes.ImagesMenu:
                    bound.Add(Root<UIImageList>());
                    Root<UIImagesMenu>();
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
                    // A scene file sets which booster each button stands for.
                    var magic = Root<UIMagicItem>();
                    SetField(magic, "_magicItem", GameEnums.Symboltems.MagicWard);
                    var allIn = Root<UIMagicAllInItem>();
                    SetField(allIn, "_magicItem", GameEnums.Symboltems.AllIn);
                    break;
                default:
                    Root<UIMainMenu>();
                    Root<UIPressBackToQuit>();
                    bound.Add(Root<UITopFreeTrialBanner>());
                    bound.Add(Root<UIOurGamesList>());
                    bound.Add(Root<UISharingMenu>());
                    break;
            }

            var binding = contextObject.AddComponent<ZenjectBinding>();
            binding.Components = bound.ToArray();
            context.Run();
        }
    }

    private static T Root<T>() where T : Component
    {
        return new GameObject(typeof(T).Name).AddComponent<T>();
    }

    private static void SetField(object target, string field, object value)
    {
        var type = target.GetType();
        while (type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public) == null)
        {
            type = type.BaseType;
        }
        type.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
    }
}
