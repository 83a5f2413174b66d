/*
 * Sets the text from its enum key through the manager, then optionally mirrors the alignment for
 * inverted locales.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UILocalizationText : UILocalizationTextAbstract
{
	[SerializeField]
	protected GameEnums.LocalizationKey _key;
	
	[SerializeField]
	protected bool _alignment = true;

	protected override void Localize()
	{
		Text.text = _localizationManager.GetValue(_key);
		
		if(_alignment)
			Text.alignment = _localizationManager.GetTextAnchor(Text.alignment);
	}
}
