/*
 * List cell for a category or collection: it shows the localized name, loads its preview image
 * once, and opens the images menu for its key when clicked. The first instance to wake becomes a
 * shared static holder, and every instance uses that holder's injected scene loader and
 * localization manager.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UICollectionItem : UIImageLoadingItem<CategoryModel>
{
	[SerializeField]
	protected Button _button = null;

	[SerializeField]
	protected Text _nameText = null;

	[SerializeField]
	protected Transform _assetParent = null;

	[Inject]
	private SceneLoader sceneLoader = null;

	[Inject]
	private LocalizationManager localizationManager = null;

	protected static UICollectionItem _instance;

	protected SceneLoader _sceneLoader => _instance.sceneLoader;
	
	protected LocalizationManager _localizationManager => _instance.localizationManager;

	protected override void Awake()
	{
		base.Awake();

		// That first instance registers no click listeners; each later instance wires up OnClick
		// and the analytics log.
		if(_instance == null)
		{
			_instance = this;
		}
		else
		{
			_button.onClick.AddListener(OnClick);
			_button.onClick.AddListener(LogClickEvent);	
		}
	}

	protected virtual void LogClickEvent()
	{
		AnalyticsManager.LogShowCollectionClick(_imageItem.Key);
	}
	
	public override void SetItem(KeyValuePair<string, CategoryModel> imageItem)
	{
		base.SetItem(imageItem);

		_nameText.text = _localizationManager.GetValue(_imageItem.Value.Localization);
	}

	protected virtual void OnClick()
	{
		AudioManager.Instance.PlayOneShot(GameEnums.Sounds.UI_Click2);
		
		// UIImagesMenu reads these statics after the scene loads, so they must be set before
		// LoadScene.
		RuntimeGameConfig.ViewMode = _listType;
		RuntimeGameConfig.CategoryItemKey = _imageItem.Key;
		_sceneLoader.LoadScene(GameEnums.Scenes.ImagesMenu);
	}

	protected override void SetImage(byte[] bytes)
	{
		SetImage(bytes, _gameConfig.CollectionImageFormat, _gameConfig.CollectionImageSize);
	}

	protected override void LoadImage()
	{
		// Does nothing while a load is pending, when there is no image path, or once a texture is
		// already shown.
		if(!_loadingTexture && _imageItem.Value != null && !string.IsNullOrEmpty(_imageItem.Value.Image) && _image.texture == null)
		{
			if(textureBytes == null || textureBytes.Length == 0)
			{
				// Set before the request so that repeated calls cannot start a second load until
				// the callback clears the flag.
				_loadingTexture = true;
				_fileManager.LoadCollectionFile(_listType, _imageItem.Value.Image, 
					(result)=>
					{
						_loadingTexture = false;
					
						textureBytes = result;
					});
			}
			else if(!_draging)
			{
				OnUIImageListEndDrag(_listType);
			}
		}
	}
}
