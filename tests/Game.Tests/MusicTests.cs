/*
 * Opens a picture in the colouring scene through InPicture and drives its music menu. It covers
 * locked, unlocked and playing tracks, unlocking a track by finishing pictures, playback seen as
 * logged AudioSource calls, and track files cached in the persistent folder's musics directory.
 * Menu, Config and Field look the menu up on every use, so they follow a newly loaded scene. The
 * list is open on page 1 of _scrollSnap and closed on page 0. The unlock reveal shows on page 0 of
 * _scrollSnapUnlocked and is hidden on page 1.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Xunit;

/// <summary>The music menu of the colouring scene: the track list, unlocking, playing and the cache.</summary>
public class MusicTests
{
    /// <summary>
    /// The config is read from the menu's own field, the instance the menu works with.
    /// </summary>
    private static RuntimeGameConfig Config => GameSession.Get<RuntimeGameConfig>(Menu, "_runtimeGameConfig");
    private static UIMusicMenu Menu => GameSession.Find<UIMusicMenu>();
    private static T Field<T>(string name) => GameSession.Get<T>(Menu, name);

    /// <summary>
    /// Single throws if no item, or more than one, has the key, so each track must be listed
    /// exactly once.
    /// </summary>
    private static UIMusicItem Item(string key) => UnityEngine.Object.FindObjectsOfType<UIMusicItem>()
        .Single(i => GameSession.Get<System.Collections.Generic.KeyValuePair<string, MusicsModel.MusicModel>>(i, "_musicItem").Key == key);

    private static void OpenMenu(GameSession game)
    {
        GameSession.Press(GameSession.Find<UIViewerMenu>(), "_musicButton");
        game.StepUntil(() => Field<ScrollSnapBase>("_scrollSnap").CurrentPage == 1, 5, "the track list");
    }

    /// <summary>Colours every region of the open picture with its own symbol, as a player taps them.</summary>
    private static void ColourPicture(GameSession game)
    {
        // Regions are tapped in key order. Each tap is a press, one frame and a release at the
        // screen point of the collider's centre, followed by a wait until the region counts as
        // used.
        foreach (var region in UnityEngine.Object.FindObjectsOfType<LayerImageItem>().OrderBy(r => r.Key).ToList())
        {
            Vector2 screen = Camera.main.WorldToScreenPoint(region.GetComponent<MeshCollider>().bounds.center);
            Input.SetMouseButtonDown(0, screen);
            game.Frames(1);
            Input.SetMouseButtonUp(0, screen);
            game.StepUntil(() => region.IsUsed, 5, "region " + region.name);
        }
    }

    private static string CacheFile(GameSession game, string sound) => Path.Combine(game.Persistent, "musics", sound);

    [Fact]
    public void FinishingTheThirdPictureUnlocksATrackThatPlaysPausesAndResumes()
    {
        using (var game = InPicture.Open("1002"))
        {
            OpenMenu(game);
            // Before anything is finished, both tracks are locked and the locked row shows Unlock
            // as its name.
            Assert.All(new[] { "drift", "breeze" }, k => Assert.Equal(UIMusicItem.Status.Locked, Item(k).CurrentStatus));
            Assert.Equal("Unlock", GameSession.Get<Text>(Item("drift"), "_nameText").text);
            GameSession.Press(Menu, "_closeButton");
            game.StepUntil(() => Field<ScrollSnapBase>("_scrollSnap").CurrentPage == 0, 5, "the list to close");

            // Two pictures were finished before; this one is the third.
            Config.CompletedImages["1000"] = DateTime.UtcNow;
            Config.CompletedImages["1001"] = DateTime.UtcNow;
            ColourPicture(game);
            game.StepUntil(() => Field<ScrollSnapBase>("_scrollSnapUnlocked").CurrentPage == 0, 5, "the reveal page");
            game.Frames(2);
            // The unlock takes the completion's place: no completion event is logged.
            Assert.False(game.Logged("coloring_complete"));
            // Exactly one track is unlocked, and either may be chosen, so the name check accepts
            // both.
            var key = Config.UnlockedMusics.Keys.Single();
            Assert.Equal(key == "drift" ? "Drift" : "Breeze", Field<Text>("_unlockedNameText").text);
            // The new-track counter reads 1 for this single unlock.
            Assert.Equal("1", Field<Text>("_unlockedCountText").text);
            Assert.Equal(UIMusicItem.Status.Unlocked, Item(key).CurrentStatus);
            GameSession.Press(Menu, "_unlockedOkButton");
            game.StepUntil(() => Field<ScrollSnapBase>("_scrollSnapUnlocked").CurrentPage == 1, 5, "the reveal to close");

            OpenMenu(game);
            // Once the reveal has been seen, the counter's badge is hidden.
            Assert.False(Field<Text>("_unlockedCountText").transform.parent.gameObject.activeSelf);
            var sound = "music_" + key;
            GameSession.Press(Item(key), "_playButton");
            game.StepUntil(() => game.Logged("AudioSource.Play " + sound), 10, "the track to play");
            // Playing the track also writes it to the cache as a wav file.
            Assert.True(File.Exists(CacheFile(game, sound + ".wav")));
            // Plaing is the playing status as the enum spells it.
            Assert.Equal(UIMusicItem.Status.Plaing, Item(key).CurrentStatus);
            GameSession.Press(Item(key), "_pauseButton");
            Assert.True(game.Logged("AudioSource.Stop " + sound));
            Assert.Equal(UIMusicItem.Status.Unlocked, Item(key).CurrentStatus);
            GameSession.Press(Item(key), "_playButton");
            // The second play is counted straight after the press, with no frames stepped.
            Assert.Equal(2, game.Log.Count(l => l == "AudioSource.Play " + sound));

            // The remembered track plays again when the next picture opens.
            GameSession.Find<SceneLoader>().LoadViewer("1005", false);
            game.WaitForScene(GameEnums.Scenes.Compose);
            // The remembered track starts by itself in the next picture, making a third play.
            game.StepUntil(() => game.Log.Count(l => l == "AudioSource.Play " + sound) == 3, 10, "the track to resume");
            Assert.Equal(UIMusicItem.Status.Plaing, Item(key).CurrentStatus);
        }
    }

    [Fact]
    public void ACachedTrackPlaysWithTheServerDownAndAnUncachedOneShowsTheError()
    {
        string persistent;
        using (var game = InPicture.Open("1002", before: config =>
        {
            config.UnlockedMusics["drift"] = DateTime.UtcNow;
            config.UnlockedMusics["breeze"] = DateTime.UtcNow;
            // The unlocks are saved to disk before the session starts, so both tracks open
            // unlocked.
            config.SaveUserData();
        }))
        {
            persistent = game.Persistent;
            OpenMenu(game);
            GameSession.Press(Item("drift"), "_playButton");
            game.StepUntil(() => game.Logged("AudioSource.Play music_drift"), 10, "drift to play");
            // Only drift was played, so only drift is in the cache.
            Assert.False(File.Exists(CacheFile(game, "music_breeze.wav")));
        }
        // Same folder, but with a server address the test expects every download from to fail.
        using (var game = InPicture.Open("1002", persistent, "http://127.0.0.1:9/"))
        {
            OpenMenu(game);
            GameSession.Press(Item("drift"), "_playButton");
            game.StepUntil(() => game.Logged("AudioSource.Play music_drift"), 10, "drift to play from the cache");
            GameSession.Press(Item("breeze"), "_playButton");
            // Starting another track stops the current one at once, and drift returns to Unlocked.
            Assert.True(game.Logged("AudioSource.Stop music_drift"));
            Assert.Equal(UIMusicItem.Status.Unlocked, Item("drift").CurrentStatus);
            game.StepUntil(() => game.Logged("[MNPopup] \"Download failed\""), 20, "the error popup");
            // Breeze is not cached, so the failed download shows an error popup and it never
            // plays.
            Assert.False(game.Logged("AudioSource.Play music_breeze"));
        }
    }

    [Fact]
    public void ALockedTrackDoesNotPlayAndTheSecondFinishedPictureUnlocksNothing()
    {
        // One picture counts as finished before, so this one is the second.
        using (var game = InPicture.Open("1002", before: config => config.CompletedImages["1000"] = DateTime.UtcNow))
        {
            OpenMenu(game);
            GameSession.Press(Item("drift"), "_playButton");
            // Thirty frames give a locked track time to react, and it must not start, change
            // status or be cached.
            game.Frames(30);
            Assert.Equal(UIMusicItem.Status.Locked, Item("drift").CurrentStatus);
            Assert.False(game.Logged("AudioSource.Play music_"));
            Assert.False(File.Exists(CacheFile(game, "music_drift.wav")));
            GameSession.Press(Menu, "_closeButton");
            game.StepUntil(() => !Menu.HasClose, 5, "the list to close");

            ColourPicture(game);
            // With no unlock, the completion event is logged as usual, unlike the third-picture
            // case.
            game.StepUntil(() => game.Logged("coloring_complete"), 10, "the second picture to finish");
            Assert.Empty(Config.UnlockedMusics);
            // The reveal snap stays on its hidden page.
            Assert.Equal(1, Field<ScrollSnapBase>("_scrollSnapUnlocked").CurrentPage);
        }
    }
}
