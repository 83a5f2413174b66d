/*
 * Checks two library pieces on their own. The native iOS alert logs its title, text and captions
 * when shown, and hands the pressed caption to OnComplete. An empty PolyTree has no first node and
 * a total of zero.
 */
using SVGImporter.ClipperLib;
using Xunit;

public class LibraryPartsTests
{
    [Fact]
    public void IosAlertHandsOverJoinedCaptionsAndReportsThePressedOne()
    {
        using (var game = new GameSession(boot: false))
        {
            var alert = MNIOSAlert.Create("Title", "Text", new[] { "OK", "Cancel" });
            string pressed = null;
            alert.OnComplete = result => pressed = result;
            alert.Show();
            // The captions are joined with a bar, so OK and Cancel become OK|Cancel.
            Assert.True(game.Logged("[MNIOSNative] \"Title\": \"Text\" actions \"OK|Cancel\""));

            MNIOSAlert.Create("Empty", "No buttons", new string[0]).Show();
            // With no captions, the actions text is empty.
            Assert.True(game.Logged("\"No buttons\" actions \"\""));

            alert.onPopUpCallBack("Cancel");
            game.Frames(1);
            Assert.Equal("Cancel", pressed);
            // The variable still holds the alert, so this comparison can only hold through an
            // overloaded equality that reports the alert as gone after the callback and one frame.
            Assert.True(alert == null);
        }
    }

    [Fact]
    public void EmptyPolyTreeHasNoFirstNodeAndNoTotal()
    {
        var tree = new PolyTree();
        Assert.Null(tree.GetFirst());
        tree.Clear();
        Assert.Equal(0, tree.Total);
    }
}
