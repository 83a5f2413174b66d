/*
 * Category variant of the collection cell: it logs category clicks, tints the background from the
 * model's HTML color string, and decodes images at the category format and size.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UICategoryItem : UICollectionItem
{
	[SerializeField]
	protected RawImage _iconImage = null;

	[SerializeField]
	protected Image _backgroundImage = null;
    
	protected override void LogClickEvent()
	{
		AnalyticsManager.LogShowCategoryClick(_imageItem.Key);
	}
    
	public override void SetItem(KeyValuePair<string, CategoryModel> imageItem)
	{
		base.SetItem(imageItem);
		
		// A color string such as "#FF8800" is parsed into the background tint.
		var color = Color.white;
		ColorUtility.TryParseHtmlString(imageItem.Value.Color, out color);
		
		_backgroundImage.color = color;
	}

	protected override void SetImage(byte[] bytes)
	{
		SetImage(bytes, _gameConfig.CategoryImageFormat, _gameConfig.CategoryImageSize);
	}

	public void SetIcon(Texture2D texture)
	{
		_iconImage.texture = texture;
	}
}
