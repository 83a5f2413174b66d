using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartOpensTheTutorialPictureAndTheNextGoesToTheMenu()
    {
        string persistent;
        using (var game = new GameSession())
        {
            persistent = game.Persistent;
            game.WaitForScene(GameEnums.Scenes.Compose);
            Assert.Equal(GameEnums.ImageListMode.Tutorial, RuntimeGameConfig.ViewMode);
            Assert.Equal("1000", RuntimeGameConfig.ImageItemKey);
            Assert.True(RuntimeGameConfig.Instance.Images.Images.Count > 1);
        }
        using (var game = new GameSession(persistent))
        {
            game.WaitForScene(GameEnums.Scenes.Menu);
            Assert.NotNull(GameSession.Find<UIMainMenu>());
        }
    }
}
