using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using Zenject;

/// <summary>
/// Localised text with store-link placeholders and optional "[itemKey]" price placeholders.
/// </summary>
public class UILocalizationPlatformText : UILocalizationText
{
	[System.Serializable]
	public class LinkModel
	{
		public string Text;
		public string Android;
		public string Ios;
	}

	[SerializeField]
	protected TextPic _textPic = null;
	
	[SerializeField]
	protected bool _updateLayout = true;
	
	[SerializeField]
	protected bool _checkPrice = false;

	[SerializeField]
	protected Text _fakeText = null;

	[Inject]
	protected GameConfig _gameConfig = null;

	[Inject]
	protected RuntimeGameConfig _runtimeGameConfig = null;

	[Inject]
	private IAPInitializeSignal _iapInitializeSignal;

	protected virtual void Awake()
	{
		if(_checkPrice)
		{
			// Prices come from IAP, so the text is localised again once IAP initialises.
			_iapInitializeSignal.Listen(OnIapInitialize);
		}

		if (_textPic != null)
        {
            _textPic.onHrefClick.AddListener(delegate (string v)
            {
                Application.OpenURL(v);
            });
        }
	}

	protected virtual void OnDestroy()
	{
		if(_checkPrice)
		{
			_iapInitializeSignal.Unlisten(OnIapInitialize);
		}
	}

	protected override void Localize()
	{
		base.Localize();

		var str = Text.text;

		var platformLinks = _gameConfig.PlatformLinks;

		foreach(var item in platformLinks)
		{
			if(str.Contains(item.Text))
			{
				// Each platform placeholder is replaced with the link of the device's store.
#if UNITY_IPHONE
				str = str.Replace(item.Text, item.Ios);
#else
				str = str.Replace(item.Text, item.Android);
#endif
			}
		}

		if(_checkPrice)
		{
			var paidItems = _runtimeGameConfig.PaidItems.Items;

			foreach(var item in paidItems)
			{
				// A placeholder is the paid item key in square brackets, e.g. "[pack1]".
				var strKey = "[" + item.Key + "]";

				if(str.Contains(strKey))
				{
					str = str.Replace(strKey, item.Value.Price);
				}
			}
		}
		
		Text.text = str;

		if(_textPic != null)
		{
			// Link regions are reset after the text changes so clicks map onto the new text.
			_textPic.Reset_m_HrefInfos();
		}

		SetFakeText();
	}
	
	protected virtual void SetFakeText()
	{
		if(_fakeText != null)
		{
			// Copies the rendered TextPic output and its style; this needs _textPic to be set
			// whenever _fakeText is.
			_fakeText.text = _textPic.OutputText;
			_fakeText.font = _textPic.font;
			_fakeText.fontSize = _textPic.fontSize;
			_fakeText.fontStyle = _textPic.fontStyle;
			_fakeText.alignment = _textPic.alignment;
			_fakeText.supportRichText = _textPic.supportRichText;
			_fakeText.horizontalOverflow = _textPic.horizontalOverflow;
			_fakeText.verticalOverflow = _textPic.verticalOverflow;
		}
	}

	protected virtual void OnIapInitialize(bool result)
	{
		// A failed IAP initialisation keeps the text as it is.
		if(result)
		{
			Localize();
		}
	}
}
