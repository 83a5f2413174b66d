/*
 * Shows the games list only when more than one entry has a non-empty Android link; with a single
 * linked game the list is hidden, and the callback is then not invoked.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class UIOurGamesList : UIImageLoadingList<UIOurGameItem, OurGamesModel.OurGameModel>
{
    public override void Initialize(Dictionary<string, OurGamesModel.OurGameModel> items, System.Action callback = null)
    {
        items = items.Where(i => i.Value.Links != null && !string.IsNullOrEmpty(i.Value.Links.Android)).ToDictionary(i => i.Key, i => i.Value);
        if (items.Count > 1)
            _coroutineManager.StartCoroutine(InitializeCoroutine(items, callback));
        else
            gameObject.SetActive(false);
    }
}
