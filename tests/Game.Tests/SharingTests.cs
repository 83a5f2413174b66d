/*
 * Drives the sharing menu end to end inside a GameSession. Each test opens a picture as a
 * returning player, then reaches the menu in one of several ways: by finishing the picture,
 * through the viewer's share button, through a list item, or by firing the menu's own signal.
 * Buttons and fields are reached by name through GameSession.Get and GameSession.Press. All the
 * static helpers read the one menu that GameSession.Resolve returns, so they only work while a
 * session runs. Page 0 of the menu's main scroll snap counts as open and page 1 as closed. Saved
 * captures are checked by decoding the PNG here and measuring its non-black pixels.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The sharing menu as the player meets it: after finishing, from the viewer's share button, from the lists.</summary>
public class SharingTests
{
    /// <summary>
    /// Resolved afresh on every use, so each helper sees whichever menu instance the running
    /// session currently holds.
    /// </summary>
    private static UISharingMenu Menu => GameSession.Resolve<UISharingMenu>();
    /// <summary>
    /// Invokes the click listeners directly rather than simulating a pointer, so the button is
    /// pressed even if it is not interactable.
    /// </summary>
    private static void PressShare(string field) => GameSession.Get<UISharingMenu.SharingButton>(Menu, field).Button.onClick.Invoke();
    /// <summary>
    /// Defaults to the menu's main scroll snap; callers pass another field name, such as the done
    /// or restart-confirm snap, to read that one instead.
    /// </summary>
    private static int Page(string snap = "_scrollSnap") => GameSession.Get<ScrollSnapBase>(Menu, snap).CurrentPage;
    /// <summary>
    /// Uses activeSelf, the object's own flag, so a child that is switched on under a hidden parent
    /// still counts as shown.
    /// </summary>
    private static bool Shown(string field) => GameSession.Get<Component>(Menu, field).gameObject.activeSelf;
    private static string Title => GameSession.Get<Text>(Menu, "_titleText").text;
    /// <summary>
    /// Read from the menu's _currentStatus field, so it reflects the status the menu was last
    /// opened with.
    /// </summary>
    private static UISharingMenu.Status Status => GameSession.Get<UISharingMenu.Status>(Menu, "_currentStatus");

    /// <summary>A returning player (past the first start) opens this picture from the menu.</summary>
    private static GameSession Open(string key)
    {
        // Each session gets its own copy of the first-start folder, so progress written by one
        // test never reaches another.
        var game = new GameSession(StartTests.ReturningPlayer());
        game.WaitForScene(GameEnums.Scenes.Menu);
        // Loads the picture straight through the scene loader, without going through the menu's
        // lists.
        GameSession.Find<SceneLoader>().LoadViewer(key, false);
        game.WaitForScene(GameEnums.Scenes.Compose);
        // Waits until the picture's regions exist; TapRegion indexes into this same GetImages
        // list.
        game.StepUntil(() => GameSession.Find<AssetImage>() != null && GameSession.Find<AssetImage>().GetImages().Count > 0, 10, "the picture");
        game.Frames(5);
        return game;
    }

    /// <summary>
    /// Projects the centre of the region's collider bounds, shifted by a fixed world offset, to
    /// screen space, and sends a press and a release there one frame apart.
    /// </summary>
    private static void TapRegion(GameSession game, int index)
    {
        var region = GameSession.Find<AssetImage>().GetImages()[index].GetComponent<MeshCollider>();
        var screen = Camera.main.WorldToScreenPoint(region.bounds.center + new Vector3(2.5f, -1.5f));
        Input.SetMouseButtonDown(0, screen);
        game.Frames(1);
        Input.SetMouseButtonUp(0, screen);
        // Twenty frames run after the release so the tap's effect is applied before the caller
        // continues.
        game.Frames(20);
    }

    /// <summary>Opens the menu the way the viewer does (its own signal) and waits for the preview zoom.</summary>
    private static void ShowMenu(GameSession game, UISharingMenu.Status status) => WaitOpen(game, () => GameSession.Resolve<ShowSharingMenuSignal>().Fire(status));

    /// <summary>
    /// Subscribes before calling open, so a zoom-finished signal fired in the same frame is not
    /// missed. With zoom false only the page is awaited; this is for callers whose scene never
    /// reports the zoom.
    /// </summary>
    private static void WaitOpen(GameSession game, Action open, bool zoom = true)
    {
        var zoomed = false;
        Action done = () => zoomed = true;
        GameSession.Resolve<OnSharingZoominFinishedSignal>().Listen(done);
        open();
        // Both conditions must hold in the same step: a zoom that has finished while the snap is
        // not yet on page 0 keeps the loop going.
        game.StepUntil(() => (zoomed || !zoom) && Page() == 0, 10, "the sharing menu");
        // Unsubscribed afterwards so this local flag's handler does not stay attached to the
        // signal.
        GameSession.Resolve<OnSharingZoominFinishedSignal>().Unlisten(done);
    }

    private static void CloseMenu(GameSession game)
    {
        GameSession.Press(Menu, "_closeButton");
        // Page 1 of the main snap is the closed position.
        game.StepUntil(() => Page() == 1, 5, "the menu to close");
    }

    /// <summary>Size of a saved PNG and the box of its non-black pixels (count, width, height).</summary>
    private static (int width, int height, int lit, int boxWidth, int boxHeight) ReadPng(string path)
    {
        // Reads a 4-byte big-endian integer, the byte order PNG uses for chunk lengths and for the
        // IHDR sizes; for the bytes 00 00 04 38 it gives 1080.
        var b = File.ReadAllBytes(path);
        int BigEndian(int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        int w = 0, h = 0, c = 0;
        var idat = new MemoryStream();
        // Skips the 8-byte signature, then walks the chunks. Each chunk is a 4-byte length, a
        // 4-byte type, the data and a 4-byte CRC, so the next chunk starts 12 + length bytes
        // further on.
        for (var i = 8; i < b.Length; i += 12 + BigEndian(i))
        {
            var type = System.Text.Encoding.ASCII.GetString(b, i + 4, 4);
            // Width and height are the first two IHDR fields, and byte 17 is the colour type: 6
            // means RGBA (4 bytes per pixel), and anything else is read as 3-byte RGB. Eight-bit
            // samples are assumed throughout.
            if (type == "IHDR") { w = BigEndian(i + 8); h = BigEndian(i + 12); c = b[i + 17] == 6 ? 4 : 3; }
            // Image data may be split over several IDAT chunks; their payloads are joined in
            // order, because the zlib stream runs across all of them.
            if (type == "IDAT") idat.Write(b, i + 8, BigEndian(i));
        }
        // Rewound so the decompressor reads the joined data from its start.
        idat.Position = 0;
        var raw = new MemoryStream();
        using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
        var data = raw.ToArray();
        // s is the number of bytes in one scanline. Each row in the inflated data is one
        // filter-type byte followed by s bytes, hence the stride of s + 1. The min and max bounds
        // start inverted so the first lit pixel sets them.
        int s = w * c, lit = 0, minX = w, maxX = -1, minY = h, maxY = -1;
        // The row above the first row is treated as all zeros, as the PNG filters require.
        var prev = new byte[s];
        for (var y = 0; y < h; y++)
        {
            // This row's filter type: 0 none, 1 Sub, 2 Up, 3 Average, 4 Paeth.
            var f = data[y * (s + 1)];
            // Copied out so the row can be unfiltered in place, each byte using the
            // already-restored bytes to its left.
            var line = data.AsSpan(y * (s + 1) + 1, s).ToArray();
            for (var x = 0; x < s; x++)
            {
                // a is the restored byte one pixel to the left, up is the byte above, and ul is
                // the byte above-left; positions left of the first pixel count as 0.
                int a = x >= c ? line[x - c] : 0, up = prev[x], ul = x >= c ? prev[x - c] : 0, p = a + up - ul;
                // Paeth picks whichever of a, up and ul is nearest to a + up - ul; ties go to a,
                // then to up.
                int paeth = Math.Abs(p - a) <= Math.Abs(p - up) && Math.Abs(p - a) <= Math.Abs(p - ul) ? a : Math.Abs(p - up) <= Math.Abs(p - ul) ? up : ul;
                // The byte addition wraps modulo 256, as the filters expect. Average uses the
                // floor of (a + up) / 2, and an unknown filter type adds nothing.
                line[x] += (byte)(f == 1 ? a : f == 2 ? up : f == 3 ? (a + up) / 2 : f == 4 ? paeth : 0);
            }
            for (var x = 0; x < w; x++)
            {
                // A pixel counts as lit when any of its red, green or blue bytes is non-zero;
                // alpha is ignored.
                if (line[x * c] + line[x * c + 1] + line[x * c + 2] > 0)
                {
                    (lit, minX, maxX, minY, maxY) = (lit + 1, Math.Min(minX, x), Math.Max(maxX, x), Math.Min(minY, y), Math.Max(maxY, y));
                }
            }
            // The restored row becomes the reference for the next row's Up, Average and Paeth
            // filters.
            prev = line;
        }
        // Box sizes are inclusive: lit pixels from x 10 to x 14 give a width of 5. With no lit
        // pixel the sizes come out as -w and -h, so a blank image has to be judged by its lit
        // count.
        return (w, h, lit, maxX - minX + 1, maxY - minY + 1);
    }

    /// <summary>
    /// The finish page must show next, gallery and restart but not continue; this is what tells it
    /// apart from the already-started page that list items open.
    /// </summary>
    [Fact]
    public void FinishingAPictureOffersSavingWithTheWatermarkThenTheGallery()
    {
        using var game = Open("1002");
        foreach (var region in new[] { 0, 2, 1 })
        {
            TapRegion(game, region);
        }
        // Only after the last of the three regions does the menu switch to the finish status and
        // settle on page 0.
        game.StepUntil(() => Status == UISharingMenu.Status.FinishColoring && Page() == 0, 10, "the finish page");
        Assert.Equal("Shared", Title);
        Assert.True(Shown("_nextButton") && Shown("_goToGalleryButton") && Shown("_restartColoredButton") && !Shown("_continueButton"));

        PressShare("_saveImageButton");
        // The done snap moves to page 2 once saving finishes, then returns to page 1 by itself,
        // which the test awaits further down.
        game.StepUntil(() => Page("_okScrollSnap") == 2, 5, "the done page");
        var png = ReadPng(Path.Combine(game.Persistent, "Gallery", Application.productName, "1002.png"));
        // Nothing is rendered, so the capture is black but for the watermark: mip level 3 of 3240x600.
        Assert.Equal((1080, 1080, 405 * 75, 405, 75), png);
        game.StepUntil(() => Page("_okScrollSnap") == 1, 5, "the done page to go");

        GameSession.Press(Menu, "_goToGalleryButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        // Leaving through the gallery button also leaves a preview of this picture in the user
        // screenshots folder.
        Assert.True(File.Exists(Path.Combine(game.Persistent, "screenshots", "user", "preview_1002.bytes")));
    }

    [Fact]
    public void TheViewersShareButtonSharesThePngAndTheReplayVideo()
    {
        using var game = Open("1003");
        WaitOpen(game, () => GameSession.Press(GameSession.Find<UIViewerMenu>(), "_shareButton"));
        Assert.Equal("Your picture", Title);

        PressShare("_nativeShareButton");
        var png = Path.Combine(game.Persistent, "screenshots", "user", "1003.png");
        // The share log line carries the exact file path and an empty url, so a match proves this
        // PNG was the file handed over for sharing.
        game.StepUntil(() => game.Logged($"file={png} url= type=image/png"), 5, "the picture share");
        Assert.Equal((1080, 1080, 405 * 75, 405, 75), ReadPng(png));

        PressShare("_videoShareButton");
        game.StepUntil(() => game.Logged("type=video/mp4"), 10, "the video share");
        // The video path lies between "file=" and " url=" on the first mp4 line; from
        // "file=x/a.mp4 url= type=video/mp4" this gives x/a.mp4, which must exist.
        Assert.True(File.Exists(game.Log.First(l => l.Contains("type=video/mp4")).Split("file=")[1].Split(" url=")[0]));
        Assert.True(game.Logged("Share subject=\"Coloured with love.\" body=\"Share picture\""));

        CloseMenu(game);
        // Closing the menu opened from the viewer keeps the player in the colouring scene.
        Assert.Equal("Compose", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Matches list entries by the key that MenuTests.Key reports; returns null while the list has
    /// not yet created the item.
    /// </summary>
    private static UIImageItem ListItem(UIImageList list, string key) => list.GetComponentsInChildren<UIImageItem>().FirstOrDefault(i => MenuTests.Key(i) == key);

    [Fact]
    public void AStartedPictureInTheListOpensTheMenuWhichSavesItsPreview()
    {
        using var game = Open("1002");
        // One tapped region starts the picture without finishing it, so back in the menu it is
        // listed as started.
        TapRegion(game, 0);
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        var list = GameSession.Get<UIWorkHistoryList>(GameSession.Find<UIMainMenu>(), "_imageList");
        UIImageItem item = null;
        // Both the item and its thumbnail texture must exist before pressing, since the menu's
        // texture comes from the item, as the loading test below checks.
        game.StepUntil(() => (item = ListItem(list, "1002")) != null && GameSession.Get<RawImage>(item, "_image").texture != null, 10, "the started picture in the list");
        // Kept so the saved PNG's size can be compared with it.
        var preview = GameSession.Get<RawImage>(item, "_image").texture;

        // Only the colouring scene's camera reports the preview zoom.
        WaitOpen(game, () => GameSession.Press(item, "_button"), zoom: false);
        Assert.Equal(UISharingMenu.Status.AlreadyStarted, Status);
        Assert.Equal("Sharing cancelled", Title);
        // The started page offers continue and restart in place of next.
        Assert.True(Shown("_continueButton") && Shown("_restartButton") && !Shown("_nextButton"));

        PressShare("_saveImageButton");
        var png = ReadPng(Path.Combine(game.Persistent, "Gallery", Application.productName, "1002.png"));
        // Only the size is compared: the saved picture has the preview texture's width and height.
        Assert.Equal((preview.width, preview.height), (png.width, png.height));

        // Escape closes the menu just as the close button does.
        Input.SetKeyDown(KeyCode.Escape);
        game.StepUntil(() => Page() == 1, 5, "back to close the menu");
        // Closing here leaves the player in the menu scene, whereas from the viewer it stays in
        // Compose.
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void APictureOpenedWhileItsPreviewStillLoadsIsTheOneSaved()
    {
        using var game = Open("1002");
        TapRegion(game, 0);
        // An empty progress record for 1001 makes it a second started picture in the list without
        // colouring it.
        GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images["1001"] = new UserDataModel.ProgressImagesModel.SavedImageModel();
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_backButton");
        game.WaitForScene(GameEnums.Scenes.Menu);
        var list = GameSession.Get<UIWorkHistoryList>(GameSession.Find<UIMainMenu>(), "_imageList");
        UIImageItem first = null, second = null;
        RawImage Image(UIImageItem item) => GameSession.Get<RawImage>(item, "_image");
        game.StepUntil(() => (first = ListItem(list, "1002")) != null && (second = ListItem(list, "1001")) != null
            && Image(first).texture != null && Image(second).texture != null, 10, "both started pictures in the list");
        WaitOpen(game, () => GameSession.Press(first, "_button"), zoom: false);
        // Opening and closing 1002 first gives the menu a texture from another picture, so keeping
        // a stale one would fail the check below.
        CloseMenu(game);
        game.Frames(30);

        // The second picture scrolls out of view long enough to be unloaded, then back, and is tapped before it loads again.
        second.gameObject.SetActive(false);
        // Deactivating the item drops its thumbnail texture to null, and the test waits for that.
        game.StepUntil(() => Image(second).texture == null, 5, "the picture to unload");
        second.gameObject.SetActive(true);
        // Pressed while the second thumbnail is still null.
        WaitOpen(game, () => GameSession.Press(second, "_button"), zoom: false);
        var save = GameSession.Get<UISharingMenu.SharingButton>(Menu, "_saveImageButton");
        // The save button's image stays off while the picture it would save is missing.
        Assert.False(save.Image.enabled);
        game.StepUntil(() => Image(second).texture != null, 5, "the picture to load");
        // Two frames let the menu pick up the newly loaded texture.
        game.Frames(2);
        // The spinner gives way to the button, and this picture is the one shared.
        Assert.True(save.Image.enabled);
        // Checked by identity, not by size: the menu must hold the second item's freshly loaded
        // texture, not the one from 1002.
        Assert.Same(Image(second).texture, GameSession.Get<Texture2D>(Menu, "_texture"));
    }

    [Fact]
    public void RestartAsksFirstAndNextOpensTheNextUnstartedPicture()
    {
        using var game = Open("1003");
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        GameSession.Press(Menu, "_restartColoredButton");
        game.Frames(2);
        // Page 0 of the confirm snap is the open confirmation and page 1 the closed one.
        Assert.Equal(0, Page("_restartConfirmScrollSnap"));
        GameSession.Press(Menu, "_restartConfirmNoButton");
        game.Frames(2);
        Assert.Equal(1, Page("_restartConfirmScrollSnap"));
        // Declining leaves no redo event in the log.
        Assert.False(game.Logged("Log event: redoBtn_tapped"));

        GameSession.Press(Menu, "_nextButton");
        // After 1003, next opens 1002 from the garden category, with the view mode set to
        // Categories.
        game.StepUntil(() => RuntimeGameConfig.ImageItemKey == "1002" && GameSession.Find<AssetImage>() != null, 10, "the next picture");
        Assert.Equal(GameEnums.ImageListMode.Categories, RuntimeGameConfig.ViewMode);
        Assert.Equal("garden", RuntimeGameConfig.CategoryItemKey);
    }

    [Fact]
    public void NextPictureTakesTheCategoryThenTheCollectionsAndAPremiumOneGoesToItsBanner()
    {
        using var game = Open("1001");
        // Every picture of the garden category is started (this one just finished).
        var progress = GameSession.Resolve<RuntimeGameConfig>().ProgressImages.Images;
        foreach (var key in new[] { "1001", "1002", "1003", "1004" })
        {
            // An empty progress record is enough for a picture to count as started.
            progress[key] = new UserDataModel.ProgressImagesModel.SavedImageModel();
        }
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        GameSession.Press(Menu, "_nextButton");
        // Next moves on to 1009 in the morning collection and switches the view mode to
        // Collections.
        game.StepUntil(() => RuntimeGameConfig.ImageItemKey == "1009" && GameSession.Find<AssetImage>() != null, 10, "the collection's next picture");
        Assert.Equal((GameEnums.ImageListMode.Collections, "morning"), (RuntimeGameConfig.ViewMode, RuntimeGameConfig.CategoryItemKey));

        // In its category the next is 1011, a premium picture: without a subscription its banner opens.
        game.Frames(5);
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        GameSession.Press(Menu, "_nextButton");
        var banner = GameSession.Resolve<UIPremiumImageBanner>();
        // Waits until the premium banner is shown for 1011, read from its _imageId field.
        game.StepUntil(() => banner.gameObject.activeSelf && GameSession.Get<string>(banner, "_imageId") == "1011", 5, "the premium banner");
        game.Frames(30);
        // The premium picture does not open: thirty frames later the current picture is still
        // 1009.
        Assert.Equal("1009", RuntimeGameConfig.ImageItemKey);
    }

    [Fact]
    public void WithEveryPictureStartedTheFinishPageOffersNoNext()
    {
        using var game = Open("1003");
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        Assert.True(Shown("_nextButton"));
        CloseMenu(game);
        var config = GameSession.Resolve<RuntimeGameConfig>();
        // Every catalogue key gets a progress record, so no unstarted picture is left anywhere.
        foreach (var key in config.Images.Images.Keys)
        {
            config.ProgressImages.Images[key] = new UserDataModel.ProgressImagesModel.SavedImageModel();
        }
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        // Neither the full nor the mini next button shows.
        Assert.False(Shown("_nextButton") || Shown("_nextMiniButton"));
    }

    [Fact]
    public void TheWatermarkGoesOnlyWithoutASubscription()
    {
        using var game = Open("1003");
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        Assert.True(Shown("_watermarkElement"));

        GameSession.Press(Menu, "_deleteWatermark");
        var paywall = UIPaidBanner.Instance;
        game.StepUntil(() => paywall.gameObject.activeSelf, 5, "the paywall");
        // The next purchase succeeds after this call; without it a purchase ends on the result
        // banner's error page, as SubscriptionTests shows.
        StandInStore.PayNextPurchase();
        // Clicks the one-week button on the paywall's first banner directly.
        GameSession.Get<System.Collections.Generic.List<UIPaidBanner.Banner>>(paywall, "_banners")[0].Buttons
            .First(b => b.Key == GameEnums.PaymentKeys.Paid1Week).Button.onClick.Invoke();
        // The result panel's button closes it and hands the purchase on to the paywall's caller.
        var result = UISubscriptionResultBanner.Instance;
        game.StepUntil(() => GameSession.Get<GameObject>(result, "_succcessfulPanel").activeInHierarchy && GameSession.Get<bool>(result, "_currentStatus"), 5, "the purchase result");
        GameSession.Press(result, "_successfulButton");
        // Both must hold: the store reports the subscription, and the menu has hidden its
        // watermark element.
        game.StepUntil(() => GameSession.Resolve<IAPManager>().HasSubscription() && !Shown("_watermarkElement"), 10, "the subscription");

        PressShare("_saveImageButton");
        var png = ReadPng(Path.Combine(game.Persistent, "Gallery", Application.productName, "1003.png"));
        // No lit pixel at all: without the watermark, the black capture is empty.
        Assert.Equal((1080, 1080, 0), (png.width, png.height, png.lit));
    }

    [Fact]
    public void RateUsShowsOnceAfterMoreThanTwoCompletedPicturesWhileOnline()
    {
        using var game = Open("1003");
        var completed = GameSession.Resolve<RuntimeGameConfig>().CompletedImages;
        // Two completed entries to start with; the picture on screen is not among them.
        completed["1001"] = completed["1002"] = DateTime.UtcNow;
        int Rates() => game.Log.Count(l => l.StartsWith("[MNRateUsPopup] \"Enjoying the game?\""));

        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        CloseMenu(game);
        // A third entry makes more than two, but this showing happens offline.
        completed["1004"] = DateTime.UtcNow;
        Application.internetReachability = NetworkReachability.NotReachable;
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        CloseMenu(game);
        // Neither the two-entry showing nor the offline one logged the rating popup.
        Assert.Equal(0, Rates());

        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        ShowMenu(game, UISharingMenu.Status.FinishColoring);
        // Back online with three entries, the popup is logged once.
        Assert.Equal(1, Rates());
        CloseMenu(game);
        ShowMenu(game, UISharingMenu.Status.CompleteImage);
        // A later showing, even with another status, does not ask again.
        Assert.Equal(1, Rates());
    }
}
