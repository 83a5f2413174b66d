/*
 * Localizes its component once on Start, then by default removes itself, so later locale changes
 * are not reapplied.
 */
using UnityEngine;
using UnityEngine.UI;

public abstract class UILocalizationAbstract : MonoBehaviour
{
	[SerializeField]
	protected bool _destroyAfterTranslate = true;

	protected LocalizationManager _localizationManager => LocalizationManager.Instance;

	protected virtual void Start()
	{
		Localize();

		if(_destroyAfterTranslate)
		{
			Destroy(this);
		}
	}

	protected abstract void Localize();
}
