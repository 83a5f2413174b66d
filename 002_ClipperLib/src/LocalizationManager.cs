/*
 * Resolves localized strings and mirrors UI layout for locales flagged to invert anchors. A text
 * lookup tries the current locale's dictionary, then falls back to the default locale, and finally
 * returns the key itself. Each layout method looks up the current locale's LocalizationItem on
 * every call. When InverseAnchor is set, it mirrors only the horizontal component. Initialize
 * publishes the instance through the static Instance, which the UI localizers read, so it must run
 * before they localize.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Zenject;

public class LocalizationManager : IInitializable
{
	public static LocalizationManager Instance;

	[Inject]
	private RuntimeGameConfig _runtimeGameConfig = null;

	[Inject]
	private GameConfig _gameConfig = null;

	public void Initialize()
	{
		Instance = this;
	}
	
	public string GetLocale()
	{
		return _gameConfig.GetLocalizationKey();
	}

	/// <summary>
	/// Swaps left and right alignments, so MiddleLeft becomes MiddleRight; the center alignments
	/// fall through unchanged.
	/// </summary>
	public TextAnchor GetTextAnchor(TextAnchor anchor)
	{
		var localizationItem = GetLocalizationItem(GetLocale());

		if(localizationItem.InverseAnchor)
		{
			switch(anchor)
			{
				case TextAnchor.LowerLeft: return TextAnchor.LowerRight;
				case TextAnchor.MiddleLeft: return TextAnchor.MiddleRight;
				case TextAnchor.UpperLeft: return TextAnchor.UpperRight;

				case TextAnchor.LowerRight: return TextAnchor.LowerLeft;
				case TextAnchor.MiddleRight: return TextAnchor.MiddleLeft;
				case TextAnchor.UpperRight: return TextAnchor.UpperLeft;
			}
		}

		return anchor;
	}

	/// <summary>
	/// Mirrors a normalized anchor or pivot around 0.5: an x of 0.2 becomes 0.8, and y stays the
	/// same.
	/// </summary>
	public Vector2 GetRectAnchor(Vector2 anchor)
	{
		var localizationItem = GetLocalizationItem(GetLocale());

		if(localizationItem.InverseAnchor)
		{
			anchor = new Vector2(1 - anchor.x, anchor.y);
		}
		
		return anchor;
	}
	
	/// <summary>
	/// Negates x, so an offset of 30 becomes -30, measured from the mirrored anchor.
	/// </summary>
	public Vector2 GetRectAnchoredPosition(Vector2 position)
	{
		var localizationItem = GetLocalizationItem(GetLocale());

		if(localizationItem.InverseAnchor)
		{
			position = new Vector2(-position.x, position.y);
		}
		
		return position;
	}
	
	/// <summary>
	/// Negating the x scale flips the content horizontally, so 1 becomes -1.
	/// </summary>
	public Vector2 GetRectScale(Vector2 scale)
	{
		var localizationItem = GetLocalizationItem(GetLocale());

		if(localizationItem.InverseAnchor)
		{
			scale = new Vector2(-scale.x, scale.y);
		}
		
		return scale;
	}

	/// <summary>
	/// Maps the enum to a string key first; if that mapping is missing or empty, it is returned
	/// without any locale lookup.
	/// </summary>
	public string GetValue(GameEnums.LocalizationKey key)
	{
		var strKey = string.Empty;
		_gameConfig.Localization.TryGetValue(key, out strKey);

		if(!string.IsNullOrEmpty(strKey))
		{
			return GetValue(strKey);
		}

		return strKey;
	}

	/// <summary>
	/// A key that is absent from both the current and the default locale, or that maps to an empty
	/// string, comes back as the key itself.
	/// </summary>
	public string GetValue(string key)
	{
		var value = key;
		
		var locale = GetLocale();
		
		var dictionary = _runtimeGameConfig.Localization.GetLocalization(locale);
		
		if(dictionary != null && dictionary.ContainsKey(key))
		{
			// GetValue(string) reaches the dictionary overload only after ContainsKey has
			// confirmed the key.
			value = GetValue(dictionary, key);
		}
		else // default locale
		{
			value = _runtimeGameConfig.Localization.GetValue(_gameConfig.DefaultLocalizationKey, key);
		}
		
		if(string.IsNullOrEmpty(value))
		{
			value = key;
		}

		return value;
	}

	public string GetValue(Dictionary<string, string> dict, string key)
	{
		var value = key;

		dict.TryGetValue(key, out value);
		
		return value;
	}

	/// <summary>
	/// Picks the first item that lists the locale; an item with no keys serves as the catch-all.
	/// </summary>
	private LocalizationItem GetLocalizationItem(string locale)
	{
		var localizationItem = _gameConfig.LocalizationLocales.FirstOrDefault(i => i.Keys.Contains(locale));

		if(localizationItem == null)
		{
			localizationItem = _gameConfig.LocalizationLocales.FirstOrDefault(i => i.Keys.Length == 0);
		}

		return localizationItem;
	}
}
