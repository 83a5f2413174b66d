/*
 * Fills the localized string's placeholders with the serialized arguments, so "{0}" becomes
 * _args[0]; without arguments the text stays as localized.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UILocalizationFormatText : UILocalizationText
{
	[SerializeField]
	private string[] _args = null;
	
	protected override void Localize()
	{
		base.Localize();
		
		if(_args != null && _args.Length > 0)
		{
			var str = Text.text;
			
			str = string.Format(str, _args);
			
			Text.text = str;
		}
	}
}
