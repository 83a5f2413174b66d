/*
 * Once at start on tablets, multiplies the raw image's UV rect width and height by a serialized
 * factor and keeps its offset, so more of the texture fits.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class FixRawImagePatternForTable : MonoBehaviour
{
	[SerializeField]
	private RawImage _rawImage = null;

	[SerializeField]
	private float _scaleFactor = 1.5f;

	private void Start()
	{
		if (DisplayInfo.IsTablet)
			_rawImage.uvRect = new Rect(_rawImage.uvRect.x, _rawImage.uvRect.y, _rawImage.uvRect.width * _scaleFactor, _rawImage.uvRect.height * _scaleFactor);
	}
}
