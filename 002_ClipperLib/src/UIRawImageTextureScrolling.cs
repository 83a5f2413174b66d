/*
 * Scrolls the raw image's texture by adding speed times frame time to an accumulated UV offset
 * each frame, keeping the UV rect size.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class UIRawImageTextureScrolling : MonoBehaviour
{
	[SerializeField]
	private RawImage _image = null;

	[SerializeField]
	private Vector2 _speed;

	private Vector2 _texoffset = Vector2.zero;

	void Update()
	{
		_texoffset += _speed * Time.deltaTime;
		_image.uvRect = new Rect(_texoffset.x, _texoffset.y, _image.uvRect.width, _image.uvRect.height);
	}
}
