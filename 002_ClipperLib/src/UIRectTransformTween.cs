/*
 * Base for tweens whose target is a RectTransform, and it requires one on the object.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public abstract class UIRectTransformTween<T> : UITweener<RectTransform, T>
{
}
