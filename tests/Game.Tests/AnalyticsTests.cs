/*
 * Drives whole game sessions and checks the lines that analytics, OneSignal and Zendesk calls
 * write to the session log. Each event is expected three times, as a Facebook, a Firebase and an
 * AppMetrica line, and a second session started with the first one's Persistent value sees what
 * the first saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AnalyticsTests
{
    [Fact]
    public void EachJobReportsItsEventToFirebaseFacebookAndAppMetrica()
    {
        // The first session's Persistent value is kept so that the second session starts from what
        // the first saved.
        string persistent;
        using (var game = new GameSession())
        {
            persistent = game.Persistent;
            game.WaitForScene(GameEnums.Scenes.Compose);
            // Parameters are expected after the name as a space and key=value pairs in braces; an
            // event without parameters ends at its name.
            AssertReported(game, "initializie", "");
            AssertReported(game, "tutor_opened", " {count=0}");
            game.StepUntil(() => Time.timeSinceLevelLoad >= 2, 10, "two seconds in the picture");
        }
        using (var game = new GameSession(persistent))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            // The seconds spent in the picture were added when its scene ended.
            Assert.True(PlayerPrefs.GetInt("avg_time") >= 2);
            // The private _settingsButton is clicked through its onClick, with no pointer input.
            GameSession.Get<Button>(GameSession.Find<UIMainMenu>(), "_settingsButton").onClick.Invoke();
            AssertReported(game, "settings_tapped", "");
        }
    }

    [Fact]
    public void AMilestoneFiresOnceAtItsCountAndNeverPastItsDays()
    {
        using (var game = new GameSession(StartTests.ReturningPlayer()))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            // A first start eight days back puts the reward_success_3 milestone past its days:
            // three successes still raise avg_reward_success to 3 but report nothing.
            RuntimeGameConfig.Instance.UserData.FirstStart = DateTime.UtcNow.AddDays(-8);
            for (int i = 0; i < 3; i++)
            {
                AnalyticsManager.LogRewardedAdSuccess();
            }
            Assert.False(game.Logged("reward_success_3"));
            Assert.Equal(3, PlayerPrefs.GetInt("avg_reward_success"));

            // With a first start of now, the fifth show reports inter_shown_5, a sixth reports
            // nothing more, and avg_inter_shown is then expected to read -1.
            RuntimeGameConfig.Instance.UserData.FirstStart = DateTime.UtcNow;
            for (int i = 0; i < 4; i++)
            {
                AnalyticsManager.LogInterAdShow();
            }
            Assert.False(game.Logged("inter_shown_5"));
            AnalyticsManager.LogInterAdShow();
            AssertReported(game, "inter_shown_5", "");
            AnalyticsManager.LogInterAdShow();
            Assert.Equal(1, Count(game, "[Firebase] LogEvent inter_shown_5"));
            Assert.Equal(-1, PlayerPrefs.GetInt("avg_inter_shown"));
        }
    }

    [Fact]
    public void AnOpenedNotificationIsReportedAndAZendeskOneOpensTheRequests()
    {
        using (var game = new GameSession(StartTests.ReturningPlayer()))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            Assert.Equal(1, Count(game, "[OneSignal] StartInit"));
            // The handler the game gave OneSignal, called as the SDK calls it when a notification is opened.
            var opened = (OneSignal.NotificationOpened)typeof(OneSignal)
                .GetField("_notificationOpened", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

            // Every opening is reported as notification_tapped whatever its data, but only
            // additionalData with a "zendesk" key opens the request list, so two openings give two
            // AppMetrica lines and one ShowRequestList.
            opened(Notification("news"));
            AssertReported(game, "notification_tapped", "");
            Assert.False(game.Logged("[Zendesk] ShowRequestList"));

            opened(Notification("zendesk"));
            Assert.True(game.Logged("[Zendesk] ShowRequestList"));
            Assert.Equal(2, Count(game, "[AppMetrica] ReportEvent notification_tapped"));
        }
    }

    [Fact]
    public void FirebaseGetsParametersAsStringsWithoutNulls()
    {
        using (var game = new GameSession(StartTests.ReturningPlayer()))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            // A null parameter is dropped from Firebase's braces but kept empty in Facebook's, and
            // the float 1.5 is written as 1.5.
            AnalyticsManager.LogSubscrTapped(null, "w1");
            AnalyticsManager.LogTutorialLeave(1.5f, 3);
            Assert.True(game.Logged("[Firebase] LogEvent Subscr_tapped {window_id=w1}"));
            Assert.True(game.Logged("[Facebook] LogAppEvent Subscr_tapped {item_id=, window_id=w1}"));
            Assert.True(game.Logged("[Firebase] LogEvent tutor_skipped {time=1.5, steps=3}"));
        }
    }

    /// <summary>
    /// Builds the result the handler gets, whose payload's additionalData holds only the given key,
    /// with the value "1".
    /// </summary>
    private static OSNotificationOpenedResult Notification(string key)
    {
        var payload = new OSNotificationPayload { additionalData = new Dictionary<string, object> { [key] = "1" } };
        return new OSNotificationOpenedResult { notification = new OSNotification { payload = payload } };
    }

    private static int Count(GameSession game, string start)
    {
        // The log is read under a lock on it, and StartsWith lets a line that goes on past the
        // prefix, for example with parameters, still count.
        lock (game.Log)
        {
            return game.Log.Count(l => l.StartsWith(start));
        }
    }

    private static void AssertReported(GameSession game, string name, string parameters)
    {
        // Logged matches part of a line, as the Zendesk line ending in "(no requests)" shows, so
        // an event logged with more parameters than given here would also pass.
        Assert.True(game.Logged("[Facebook] LogAppEvent " + name + parameters), "Facebook " + name);
        Assert.True(game.Logged("[Firebase] LogEvent " + name + parameters), "Firebase " + name);
        Assert.True(game.Logged("[AppMetrica] ReportEvent " + name + parameters), "AppMetrica " + name);
    }
}
