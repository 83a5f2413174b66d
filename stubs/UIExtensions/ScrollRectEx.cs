// Stand-in for Unity UI Extensions' ScrollRectEx (UnityEngine.UI.Extensions): a ScrollRect for nested
// scroll views; the game only names the type.
namespace UnityEngine.UI.Extensions
{
    public class ScrollRectEx : ScrollRect
    {
    }
}
