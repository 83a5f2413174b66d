// Stand-in for Unity UI Extensions' UILineRenderer (UnityEngine.UI.Extensions): a MaskableGraphic that
// would draw a line through points. The game only switches it on and off (enabled); nothing is drawn.
namespace UnityEngine.UI.Extensions
{
    public class UILineRenderer : MaskableGraphic
    {
    }
}
