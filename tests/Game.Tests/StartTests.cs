/*
 * Tests how the game starts from its saved catalogues and the server. A first start fetches and
 * saves every catalogue and opens the tutorial picture. Later starts read the saved files, refetch
 * only what changed, walk the server list, cope offline, and reopen the tutorial when too few
 * pictures are saved. ReturningPlayer performs one first start, caches its folder and hands every
 * caller a fresh copy, so a test can edit the save files with Read and Write before booting.
 * Sessions built with boot false start only when Program.Boot is called, so files or reachability
 * can be changed first.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

#pragma warning disable SYSLIB0011 // the game's save files are BinaryFormatter files

public class StartTests
{
    /// <summary>
    /// Never answers in these tests: a boot against it still reaches the menu from the saved files,
    /// and when it heads the server list the next server becomes current.
    /// </summary>
    private const string DeadServer = "http://127.0.0.1:9/";

    /// <summary>
    /// The catalogue files, each stored at data/&lt;name&gt;.save, that must all exist before a
    /// first start counts as saved.
    /// </summary>
    private static readonly string[] Saves = { "Versions", "Servers", "Categories", "Collections", "Images", "Localization",
        "PaidItems", "Musics", "OurGames", "Events", "UserData" };

    /// <summary>
    /// Folder of the single first start made by ReturningPlayer: null until the first call, then
    /// reused for every copy.
    /// </summary>
    private static string _firstStarted;

    [Fact]
    public void FirstStartSavesTheCataloguesAndOpensTheTutorialPictureTheNextGoesToTheMenu()
    {
        string persistent;
        int images;
        using (var game = new GameSession())
        {
            persistent = game.Persistent;
            game.WaitForScene(GameEnums.Scenes.Compose);
            Assert.Equal(GameEnums.ImageListMode.Tutorial, RuntimeGameConfig.ViewMode);
            Assert.Equal("1000", RuntimeGameConfig.ImageItemKey);
            images = RuntimeGameConfig.Instance.Images.Images.Count;
            // The first start must fetch the whole server catalogue, measured against images.json
            // in the server folder.
            Assert.Equal(ServerImages(), images);
            Assert.Equal(game.Server, RuntimeGameConfig.Server);
            // The catalogues are written on worker tasks, as in the game.
            WaitForSaves(game);
        }
        // Same folder, booted by hand against the silent server, so everything the menu shows
        // comes from the files the first session saved.
        using (var game = new GameSession(persistent, boot: false))
        {
            Program.Boot(DeadServer);
            game.WaitForScene(GameEnums.Scenes.Menu);
            Assert.NotNull(GameSession.Find<UIMainMenu>());
            // TutorialComplete is 1 once the tutorial picture has been seen; the one-picture test
            // expects it to rise to 2.
            Assert.Equal(1, RuntimeGameConfig.Instance.UserData.TutorialComplete);
            Assert.Equal(images, RuntimeGameConfig.Instance.Images.Images.Count);
        }
    }

    [Fact]
    public void OnlyTheCatalogueWithANewerVersionIsFetchedAgain()
    {
        var persistent = ReturningPlayer();
        var images = Read<ImagesModel>(persistent, "Images");
        images.Timestamp = 1;
        images.Images = images.Images.Take(1).ToDictionary(i => i.Key, i => i.Value);
        // The saved images are cut to one entry with timestamp 1; after booting the full list is
        // back, so that catalogue was fetched again.
        Write(persistent, "Images", images);
        var categories = Read<CategoriesModel>(persistent, "Categories");
        // The categories keep their saved version, so the removed entry must still be missing
        // after the boot.
        categories.Categories.Remove(categories.Categories.Keys.First());
        Write(persistent, "Categories", categories);

        using (var game = new GameSession(persistent))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            Assert.Equal(ServerImages(), RuntimeGameConfig.Instance.Images.Images.Count);
            Assert.Equal(categories.Categories.Count, RuntimeGameConfig.Instance.Categories.Categories.Count);
            // Replacing a save leaves the previous file as <name>.save.old; the images file gets
            // one, and the categories file must not.
            game.StepUntil(() => File.Exists(SavePath(persistent, "Images") + ".old"), 5, "Images.save replaced");
            Assert.False(File.Exists(SavePath(persistent, "Categories") + ".old"));
        }
    }

    [Fact]
    public void TheServersAreTriedInOrderAndTheOneThatAnswersBecomesCurrent()
    {
        var persistent = ReturningPlayer();
        using (var game = new GameSession(persistent, boot: false))
        {
            var servers = Read<ServersModel>(persistent, "Servers");
            // The silent server comes first and the live one second.
            servers.Servers = new System.Collections.Generic.List<string> { DeadServer, game.Server };
            Write(persistent, "Servers", servers);
            // Older pictures, and saved versions that say so: only the versions of the second server
            // tell that newer ones are there.
            var images = Read<ImagesModel>(persistent, "Images");
            images.Timestamp = 1;
            images.Images = images.Images.Take(2).ToDictionary(i => i.Key, i => i.Value);
            Write(persistent, "Images", images);
            var versions = Read<VersionsModel>(persistent, "Versions");
            versions.Images = 1;
            Write(persistent, "Versions", versions);

            // Boot is handed the silent server too, so only the saved list can lead to the live
            // one.
            Program.Boot(DeadServer);
            game.WaitForScene(GameEnums.Scenes.Menu);
            Assert.Equal(game.Server, RuntimeGameConfig.Server);
            Assert.Equal(ServerImages(), RuntimeGameConfig.Instance.Images.Images.Count);
        }
    }

    [Fact]
    public void OfflineTheSavedCataloguesAreUsedAndTheStoreReportsAtOnce()
    {
        var persistent = ReturningPlayer();
        using (var game = new GameSession(persistent, boot: false))
        {
            // Set before booting, so the start runs with no network; the menu must appear within
            // the shorter limit of 5.
            Application.internetReachability = NetworkReachability.NotReachable;
            Program.Boot(game.Server);
            game.WaitForScene(GameEnums.Scenes.Menu, 5);
            Assert.Equal(ServerImages(), RuntimeGameConfig.Instance.Images.Images.Count);
            // No store initialisation is logged while offline.
            Assert.False(game.Logged("[IAP] Initialize"));
        }
    }

    [Fact]
    public void WithOnePictureOrLessTheTutorialOpensAgain()
    {
        var persistent = ReturningPlayer();
        var images = Read<ImagesModel>(persistent, "Images");
        // A single saved picture is one or fewer, which sends a player who has already seen the
        // tutorial back to it.
        images.Images = images.Images.Take(1).ToDictionary(i => i.Key, i => i.Value);
        Write(persistent, "Images", images);

        using (var game = new GameSession(persistent, boot: false))
        {
            Program.Boot(DeadServer);
            game.WaitForScene(GameEnums.Scenes.Compose);
            Assert.Equal(GameEnums.ImageListMode.Tutorial, RuntimeGameConfig.ViewMode);
            Assert.Equal(2, RuntimeGameConfig.Instance.UserData.TutorialComplete);
        }
        // The raised counter is also written to the UserData save, read here after the session is
        // disposed.
        Assert.Equal(2, Read<UserDataModel>(persistent, "UserData").TutorialComplete);
    }

    /// <summary>A copy of a player's folder after a first start: catalogues saved, tutorial seen.</summary>
    internal static string ReturningPlayer()
    {
        // The first start runs only once; its folder is never handed out itself, only copied.
        if (_firstStarted == null)
        {
            using (var game = new GameSession())
            {
                game.WaitForScene(GameEnums.Scenes.Compose);
                WaitForSaves(game);
                _firstStarted = game.Persistent;
            }
        }
        // A unique folder in the temp directory, named by a GUID without dashes.
        var copy = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        // Files ending in .new, which WaitForSaves waits to be gone from data, are not copied.
        foreach (var file in Directory.GetFiles(_firstStarted, "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".new")))
        {
            var target = Path.Combine(copy, Path.GetRelativePath(_firstStarted, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target);
        }
        return copy;
    }

    private static void WaitForSaves(GameSession game)
    {
        // Done when every catalogue has its .save file and no .new file is left in the data
        // folder; the limit is 30.
        game.StepUntil(() => Saves.All(s => File.Exists(SavePath(game.Persistent, s)))
            && !Directory.GetFiles(Path.Combine(game.Persistent, "data"), "*.new").Any(), 30, "the saved catalogues");
    }

    private static int ServerImages()
    {
        // Counts the children of the images token in the server's images.json, the number of
        // pictures a full fetch should give.
        return JObject.Parse(File.ReadAllText(Path.Combine(GameSession.ServerFolder, "db", "images.json")))["images"].Count();
    }

    private static string SavePath(string persistent, string name)
    {
        return Path.Combine(persistent, "data", name + ".save");
    }

    /// <summary>
    /// Loads a save with BinaryFormatter, the format the game writes; it throws if the file is
    /// missing or holds another type.
    /// </summary>
    internal static T Read<T>(string persistent, string name)
    {
        using (var stream = File.OpenRead(SavePath(persistent, name)))
        {
            return (T)new BinaryFormatter().Deserialize(stream);
        }
    }

    private static void Write(string persistent, string name, object model)
    {
        // File.Create truncates any existing file, so the whole model replaces the save.
        using (var stream = File.Create(SavePath(persistent, name)))
        {
            new BinaryFormatter().Serialize(stream, model);
        }
    }
}
