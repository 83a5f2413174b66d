/*
 * Back button for the viewer that closes the open music or sharing menu first, checked in that
 * order, and only when neither reports HasClose fires SaveDataSignal with EndViewerSignal.Fire as
 * its callback, so the viewer ends after data is saved.
 */
using UnityEngine;
using Zenject;

public class UISaveBeforeBackButton : UIPressBackToAction
{
	#region Fields
	[Inject] private UISharingMenu  _sharingMenu = null;
	[Inject] private UIMusicMenu    _musicMenu = null;
    [Inject] private SaveDataSignal _saveDataSignal = null;
	[Inject] private EndViewerSignal _endViewerSignal = null;
    #endregion

    #region Functions
    protected override void OnClick()
	{
        if(_musicMenu.HasClose)
        {
            _musicMenu.Close();
        }
        else if(_sharingMenu.HasClose)
        {
			_sharingMenu.Close();
        }
        else
        {
            _saveDataSignal.Fire(_endViewerSignal.Fire);
        }
	}
	#endregion
}
