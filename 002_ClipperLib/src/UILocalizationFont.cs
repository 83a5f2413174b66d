/*
 * Mirrors only the Text alignment for inverted locales and leaves the text content unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UILocalizationFont : UILocalizationTextAbstract
{
	[SerializeField]
	protected bool _alignment = true;
			
	protected override void Localize()
	{
		if(_alignment)
			Text.alignment = _localizationManager.GetTextAnchor(Text.alignment);
	}
}
