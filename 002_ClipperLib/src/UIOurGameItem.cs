/*
 * A list cell for one game entry. Its image is a collection file named in the entry, decoded with
 * the apps format and size from GameConfig, and a click opens the entry's Android link.
 */
using System.Collections.Generic;
using static GameEnums;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class UIOurGameItem : UIImageLoadingItem<OurGamesModel.OurGameModel>
{
    [SerializeField]
    protected Button _button;
    
    protected override void Awake()
    {
        base.Awake();
        _button.onClick.AddListener(OnClick);
    }

    public override void SetItem(KeyValuePair<string, OurGamesModel.OurGameModel> imageItem)
    {
        base.SetItem(imageItem);
    }

    protected virtual void OnClick()
    {
        // Entries without Links ignore clicks.
        if (_imageItem.Value.Links != null)
            Application.OpenURL(_imageItem.Value.Links.Android);
    }

    protected override void LoadImage()
    {
        // _loadingTexture blocks a second request while one is out. The callback may set
        // textureBytes after the cell was hidden, in which case the setter drops them.
        if (!_loadingTexture && !string.IsNullOrEmpty(_imageItem.Value.Image) && _image.texture == null)
        {
            if (textureBytes == null || textureBytes.Length == 0)
            {
                _loadingTexture = true;
                _fileManager.LoadCollectionFile(_listType, _imageItem.Value.Image, (result) =>
                {
                    _loadingTexture = false;
                    textureBytes = result;
                });
            }
            else if (!_draging)
                OnUIImageListEndDrag(_listType);
        }
    }

    protected override void SetImage(byte[] bytes)
    {
        SetImage(bytes, _gameConfig.AppsImageFormat, _gameConfig.AppsImageSize);
    }
}
