/*
 * Base for localizers that act on a Text, exposed through Text.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public abstract class UILocalizationTextAbstract : UILocalizationAbstract
{
	[SerializeField]
	protected Text _text;

	protected Text Text => _text;
}
