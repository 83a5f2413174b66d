/*
 * Drives a returning player's main menu through GameSession. It opens the new-pictures, category
 * and collection lists, follows their buttons into the images menu and the colouring scene, and
 * checks order, thumbnails, scrolling to the end, the icon cache and the back path. Private UI
 * fields are read by name through GameSession.Get, so renaming such a field breaks these tests.
 * After every scene change the menu and its lists are looked up again, because references taken in
 * the previous scene point at destroyed objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // A player past the first start (the tutorial); each test starts again from a copy of that folder,
    // so the game opens the menu. `before` may change the copy first.
    internal static GameSession Menu(Action<string> before = null)
    {
        var copy = StartTests.ReturningPlayer();
        before?.Invoke(copy);
        var game = new GameSession(copy);
        game.WaitForScene(GameEnums.Scenes.Menu);
        return game;
    }

    private static T Field<T>(object owner, string field) => GameSession.Get<T>(owner, field);

    // The list's items in the order they sit in its scroll view.
    private static List<MonoBehaviour> Items(Component list)
    {
        var content = Field<ScrollRect>(list, "_scrollView").content;
        // Each child's first MonoBehaviour is taken as the list item. A prefab with another script
        // ahead of the item script would yield the wrong component.
        return Enumerable.Range(0, content.childCount).Select(i => content.GetChild(i).GetComponent<MonoBehaviour>()).ToList();
    }

    /// <summary>
    /// The field is read through dynamic, so any tile whose _imageItem has a Key works without
    /// naming the tile's type.
    /// </summary>
    internal static string Key(MonoBehaviour item) => (string)((dynamic)Field<object>(item, "_imageItem")).Key;

    private static string[] Keys(Component list) => Items(list).Select(Key).ToArray();

    /// <summary>
    /// Stays null until the tile's picture has loaded, and the waits below use this as their
    /// signal.
    /// </summary>
    private static Texture2D Thumbnail(MonoBehaviour item) => (Texture2D)Field<RawImage>(item, "_image").texture;

    /// <summary>
    /// First throws when no tile has the key, which fails the test at that point.
    /// </summary>
    private static MonoBehaviour ItemOf(Component list, string key) => Items(list).First(i => Key(i) == key);

    private static UIImageList ImageList() => GameSession.Find<UIImageList>();

    [Fact]
    public void TheMenuShowsTheCataloguesAndOpensTheirListsAndPictures()
    {
        using var game = Menu();
        var menu = GameSession.Find<UIMainMenu>();
        var newImages = Field<UINewImagesList>(menu, "_newImageList");
        var categories = Field<UICategoryList>(menu, "_categoryList");
        var collections = Field<UICollectionList>(menu, "_collectionList");
        // Waits until the new list has at least two tiles whose first two thumbnails are loaded,
        // and every category and collection tile has its picture. The number is the limit given to
        // StepUntil and the text says what was awaited.
        game.StepUntil(() => Items(newImages).Count >= 2 && Items(newImages).Take(2).All(i => Thumbnail(i) != null)
            && Items(categories).Concat(Items(collections)).All(i => Thumbnail(i) != null), 10, "the menu's pictures");

        // This player has no started pictures yet, so the works list stays hidden; compare the
        // next test, where it shows once progress exists.
        Assert.False(Field<UIWorkHistoryList>(menu, "_imageList").gameObject.activeSelf);
        // The menu records in PlayerPrefs that it has asked about the free trial; waiting for that
        // flag lets the offer happen before the lists are read.
        game.StepUntil(() => PlayerPrefs.GetInt("AskedFreeTrial", 0) == 1, 5, "the free-trial offer");
        // New pictures come newest first, so 1011 precedes 1010.
        Assert.Equal(new[] { "1011", "1010" }, Keys(newImages).Take(2));
        // Only 1011 carries the premium marker.
        Assert.True(Field<GameObject>(ItemOf(newImages, "1011"), "_premiumImage").activeSelf);
        Assert.False(Field<GameObject>(ItemOf(newImages, "1010"), "_premiumImage").activeSelf);
        Assert.Equal(new[] { "Garden", "Sea", "Shapes" }, Items(categories).Select(i => Field<Text>(i, "_nameText").text));
        Assert.Equal(new[] { "Bright morning", "Quiet evening" }, Items(collections).Select(i => Field<Text>(i, "_nameText").text));

        // See all opens the images menu titled New pictures, in the same order as the menu's
        // strip.
        GameSession.Press(newImages, "_seeAllButton");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        var imagesMenu = GameSession.Find<UIImagesMenu>();
        Assert.Equal("New pictures", Field<Text>(imagesMenu, "_titleText").text);
        game.StepUntil(() => Items(ImageList()).Count >= 2, 5, "new pictures");
        Assert.Equal(new[] { "1011", "1010" }, Keys(ImageList()).Take(2));

        GameSession.Press(imagesMenu, "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        // The menu scene was loaded again, so the old list reference is stale and must be
        // replaced.
        categories = Field<UICategoryList>(GameSession.Find<UIMainMenu>(), "_categoryList");
        game.StepUntil(() => Items(categories).Count == 3, 5, "categories");
        // Index 1 is Sea in the order Garden, Sea, Shapes; the logged event carries the lowercase
        // category id.
        GameSession.Press(Items(categories)[1], "_button");
        Assert.True(game.Logged("[Firebase] LogEvent category_tapped {category_id=sea}"));
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        imagesMenu = GameSession.Find<UIImagesMenu>();
        Assert.Equal("Sea", Field<Text>(imagesMenu, "_titleText").text);
        // The category's own icon and the second tile's thumbnail must both be loaded before keys
        // are compared.
        game.StepUntil(() => Field<RawImage>(imagesMenu, "_iconImage").texture != null && Items(ImageList()).Count >= 2
            && Thumbnail(Items(ImageList())[1]) != null, 10, "the category's icon and pictures");
        Assert.Equal(new[] { "1008", "1007" }, Keys(ImageList()).Take(2));

        GameSession.Press(ItemOf(ImageList(), "1007"), "_button");
        game.WaitForScene(GameEnums.Scenes.Compose);
        // Pressing a tile both opens the colouring scene and sets the picture key it will use.
        Assert.Equal("1007", RuntimeGameConfig.ImageItemKey);
    }

    [Fact]
    public void MyWorksListsStartedPicturesNewestFirstAndOffersToContinueThem()
    {
        using var game = Menu();
        var menu = GameSession.Find<UIMainMenu>();
        var progress = RuntimeGameConfig.Instance.ProgressImages.Images;
        // Timestamps 100, 300 and 200 give the expected order 1007 (300), 1005 (200), 1003 (100).
        progress["1003"] = new UserDataModel.ProgressImagesModel.SavedImageModel { Timestamp = 100 };
        progress["1007"] = new UserDataModel.ProgressImagesModel.SavedImageModel { Timestamp = 300 };
        progress["1005"] = new UserDataModel.ProgressImagesModel.SavedImageModel { Timestamp = 200 };

        // The menu reads the works when it opens again.
        GameSession.Press(Field<UINewImagesList>(menu, "_newImageList"), "_seeAllButton");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        GameSession.Press(GameSession.Find<UIImagesMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        var works = Field<UIWorkHistoryList>(GameSession.Find<UIMainMenu>(), "_imageList");
        // With started pictures present, the works list is now shown.
        Assert.True(works.gameObject.activeSelf);
        game.StepUntil(() => Items(works).Count == 3, 5, "three works");
        Assert.Equal(new[] { "1007", "1005", "1003" }, Keys(works));

        GameSession.Press(ItemOf(works, "1005"), "_button");
        // The sharing menu is searched for including inactive objects, because it may not be
        // active when the search runs.
        var sharing = SceneManager.GetActiveScene().GetRootGameObjects().Select(r => r.GetComponentInChildren<UISharingMenu>(true)).First(m => m != null);
        // 1005 has saved progress, so the menu must reach the AlreadyStarted status rather than a
        // fresh start.
        game.StepUntil(() => Field<UISharingMenu.Status>(sharing, "_currentStatus") == UISharingMenu.Status.AlreadyStarted, 5, "the sharing menu");
        Assert.Equal("1005", RuntimeGameConfig.ImageItemKey);
        // Only one of the two continue buttons is active, depending on the layout, so the visible
        // one is pressed.
        var continueButton = Field<Button>(sharing, "_continueButton").gameObject.activeSelf ? "_continueButton" : "_continueMiniButton";
        GameSession.Press(sharing, continueButton);
        game.WaitForScene(GameEnums.Scenes.Compose);
        Assert.Equal("1005", RuntimeGameConfig.ImageItemKey);
        // The picture opens in Continue mode, resuming the saved progress.
        Assert.Equal(GameEnums.ImageColoringMode.Continue, RuntimeGameConfig.ImageColoringMode);
    }

    // Scrolls the list to its end as a player would, again while more tiles come, and gives the keys of
    // the tiles shown on the way (active in its content), in order.
    private static List<string> Scrolled(GameSession game, Component list)
    {
        // Setting the normalized position to 0 puts the view at its bottom; the loop ends after
        // three passes in a row in which the child count stayed the same.
        var view = Field<ScrollRect>(list, "_scrollView");
        var shown = new List<string>();
        for (var still = 0; still < 3;)
        {
            var count = view.content.childCount;
            view.verticalNormalizedPosition = 0;
            game.Frames(5);
            shown.AddRange(Items(list).Where(i => i.gameObject.activeSelf).Select(Key).Except(shown));
            // For example, if the first pass grows the children from 20 to 25 and they then stay
            // at 25, the counter goes 0, 1, 2, 3 and the loop ends after the fourth pass.
            still = view.content.childCount == count ? still + 1 : 0;
        }
        return shown;
    }

    /// <summary>
    /// The count is from - to + 1, so Down(1016, 1012) gives 1016, 1015, 1014, 1013, 1012; from
    /// must not be below to.
    /// </summary>
    private static IEnumerable<string> Down(int from, int to) => Enumerable.Range(to, from - to + 1).Reverse().Select(k => k.ToString());

    [Fact]
    public void ListsShowEveryPublishedPictureToTheirEndAndDropUnknownAndFutureOnes()
    {
        using var game = Menu();
        var config = RuntimeGameConfig.Instance;
        foreach (var key in Down(1024, 1012))
        {
            // Adds pictures 1012 to 1024, all sharing one past timestamp and the same preview and
            // bundle files.
            config.Images.Images[key] = new ImageModel { Image = "preview_1000.bytes", Android = "picture_a.bundle", Timestamp = 1700000000 };
        }
        // Current Unix seconds plus 86400 (one day), so the three pictures below are dated in the
        // future.
        var future = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds + 86400;
        config.Images.Images["1013"].Timestamp = future;
        config.Images.Images["1001"].Timestamp = future;
        config.Images.Images["1002"].Timestamp = future;
        // 1002 is future-dated but already started, which keeps it visible in its category below.
        config.ProgressImages.Images["1002"] = new UserDataModel.ProgressImagesModel.SavedImageModel { Timestamp = 1 };
        // The garden category gets 1016 down to 1012 and an unknown key, 999.
        config.Categories.GetItem("garden").Items.AddRange(Down(1016, 1012).Append("999"));
        config.Collections.GetItem("morning").Items.AddRange(Down(1024, 1017));
        // Expected new list: every picture from 1024 down to 1005 except 1013, which is now
        // future-dated.
        var newest = Down(1024, 1005).Where(k => k != "1013");

        GameSession.Press(Field<UINewImagesList>(GameSession.Find<UIMainMenu>(), "_newImageList"), "_seeAllButton");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        Assert.Equal(newest, Scrolled(game, ImageList()));
        GameSession.Press(GameSession.Find<UIImagesMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        var menu = GameSession.Find<UIMainMenu>();
        // The menu's own new-pictures strip must reach the same end as the full list.
        Assert.Equal(newest, Scrolled(game, Field<UINewImagesList>(menu, "_newImageList")));

        GameSession.Press(Items(Field<UICategoryList>(menu, "_categoryList"))[0], "_button");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        // Garden drops the future 1013 and the unknown 999 but keeps the started 1002 after its
        // earlier pictures.
        Assert.Equal(new[] { "1016", "1015", "1014", "1012", "1004", "1003", "1002" }, Scrolled(game, ImageList()));
        GameSession.Press(GameSession.Find<UIImagesMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        GameSession.Press(Items(Field<UICollectionList>(GameSession.Find<UIMainMenu>(), "_collectionList"))[0], "_button");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        // The collection shows the added 1024 to 1017 first, then its earlier 1009 and 1005.
        Assert.Equal(Down(1024, 1017).Concat(new[] { "1009", "1005" }), Scrolled(game, ImageList()));
    }

    [Fact]
    public void AScrollSnapLinkerWithNoOtherSnapFollowsItsControllerAfterBeingHiddenAndShownAgain()
    {
        using var game = Menu();
        UIScrollSnapLinker linker;
        // Inside the DeferAwake scope the linker is built, injected from the scene's container and
        // given its private fields by reflection. The controller is a bare ScrollRect and
        // _antiScrollSnap is null.
        using (Player.DeferAwake())
        {
            // A scene's snap that follows a controller list, with no other snap assigned.
            linker = new GameObject("Linked", typeof(ScrollRect), typeof(UnityEngine.UI.Extensions.ScrollSnapBase)).AddComponent<UIScrollSnapLinker>();
            GameSession.Find<Zenject.SceneContext>().Container.Inject(linker);
            typeof(UIScrollSnapLinker).GetField("_controllerScrollRect", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(linker, new GameObject("Controller").AddComponent<ScrollRect>());
            typeof(UIScrollSnapLinker).GetField("_antiScrollSnap", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(linker, null);
        }
        game.Frames(2);
        // Turning the object off and on runs its disable and enable handlers, which is the path
        // under test.
        linker.gameObject.SetActive(false);
        linker.gameObject.SetActive(true);
        Field<ScrollRect>(linker, "_controllerScrollRect").normalizedPosition = new Vector2(0, 0.3f);
        game.Frames(2);
        // After the controller moves, _currentValue must read 0.8 to three decimal places.
        Assert.Equal(0.8f, Field<float>(linker, "_currentValue"), 3);
        // No exception raised along the way may come from the linker.
        Assert.DoesNotContain(Player.Exceptions, e => e.StackTrace.Contains(nameof(UIScrollSnapLinker)));
    }

    [Fact]
    public void IconsAreReadFromTheCacheBeforeTheServerAndDownloadsAreCached()
    {
        // 64 bytes of the value 7. They are seeded as the sea icon before the game starts, so
        // matching them proves the icon came from the cache.
        var cached = Enumerable.Repeat((byte)7, 4 * 4 * 4).ToArray();
        string persistent = null;
        using var game = Menu(copy =>
        {
            persistent = copy;
            Directory.CreateDirectory(Path.Combine(copy, "bundles", "categories"));
            File.WriteAllBytes(Path.Combine(copy, "bundles", "categories", "category_sea.bytes"), cached);
        });
        var categories = Field<UICategoryList>(GameSession.Find<UIMainMenu>(), "_categoryList");
        game.StepUntil(() => Items(categories).Count == 3 && Items(categories).All(i => Thumbnail(i) != null), 10, "category pictures");

        // Index 1 is the sea category.
        Assert.Equal(cached, Thumbnail(Items(categories)[1]).GetRawTextureData());
        var garden = Path.Combine(persistent, "bundles", "categories", "category_garden.bytes");
        // Garden has no cached file, so it is downloaded and then written. The wait needs the file
        // to reach the seeded icon's 64-byte length.
        game.StepUntil(() => File.Exists(garden) && new FileInfo(garden).Length == cached.Length, 5, "the garden picture in the cache");
        Assert.Equal(File.ReadAllBytes(garden), Thumbnail(Items(categories)[0]).GetRawTextureData());
        // The garden bytes differ from the seeded sea bytes, so the garden picture came from the
        // download.
        Assert.NotEqual(cached, File.ReadAllBytes(garden));
    }

    [Fact]
    public void InTheFirstSessionBackLeavesEachListForTheMenu()
    {
        // No player folder is given, and the game is expected to start in the tutorial picture in
        // Compose.
        using var game = new GameSession();
        game.WaitForScene(GameEnums.Scenes.Compose);
        game.StepUntil(() => GameSession.Find<AssetImage>() != null, 10, "the tutorial picture");
        GameSession.Press(GameSession.Find<UITutorialMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);

        var categories = Field<UICategoryList>(GameSession.Find<UIMainMenu>(), "_categoryList");
        game.StepUntil(() => Items(categories).Count == 3, 5, "categories");
        GameSession.Press(Items(categories)[0], "_button");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        GameSession.Press(GameSession.Find<UIImagesMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu, 5);

        GameSession.Press(Field<UINewImagesList>(GameSession.Find<UIMainMenu>(), "_newImageList"), "_seeAllButton");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        // The Escape key acts as back and also returns to the menu.
        Input.SetKeyDown(KeyCode.Escape);
        game.WaitForScene(GameEnums.Scenes.Menu, 5);
    }

    [Fact]
    public void BackReturnsThroughTheScenesOpenedSkippingTheColouringScene()
    {
        using var game = Menu();
        var categories = Field<UICategoryList>(GameSession.Find<UIMainMenu>(), "_categoryList");
        game.StepUntil(() => Items(categories).Count == 3, 5, "categories");
        // Index 2 is the Shapes category.
        GameSession.Press(Items(categories)[2], "_button");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        game.StepUntil(() => Items(ImageList()).Count >= 2, 5, "the shapes");
        GameSession.Press(ItemOf(ImageList(), "1010"), "_button");
        game.WaitForScene(GameEnums.Scenes.Compose);
        game.StepUntil(() => GameSession.Find<AssetImage>() != null, 10, "the picture");

        // Back from the picture returns to the images menu it came from, not to the main menu.
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.ImagesMenu);
        Assert.Equal("Shapes", Field<Text>(GameSession.Find<UIImagesMenu>(), "_titleText").text);
        GameSession.Press(GameSession.Find<UIImagesMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        Assert.NotNull(GameSession.Find<UIMainMenu>());
    }
}
