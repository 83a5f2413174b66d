/*
 * Rebuilds a page of symbol buttons: items from the previous call are destroyed, then one clone of
 * the hidden template is made per symbol, given its list position as index and activated.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class UISymbolPage : MonoBehaviour
{
    #region Fields
    [SerializeField] private UISymbolItem _baseSymbolItem;

    private List<UISymbolItem> _symbolItems = new List<UISymbolItem>();
    #endregion

    #region Functions
    public void SetSymbols(List<LayerSymbolItem> symbols)
    {
        foreach (UISymbolItem item in _symbolItems)
        {
            Destroy(item.gameObject);
        }

        _symbolItems.Clear();
        UISymbolItem symbolItem;
        for (int i = 0; i < symbols.Count; i++)
        {
            symbolItem = Instantiate(_baseSymbolItem, transform);
            symbolItem.SetSymbol(symbols[i], i);
            symbolItem.gameObject.SetActive(true);
            _symbolItems.Add(symbolItem);
        }
    }
    #endregion
}
