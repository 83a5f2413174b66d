/*
 * Collection list specialized to UICollectionItem cells over CategoryModel data.
 */
using UnityEngine;

public class UICollectionList : UIImageLoadingList<UICollectionItem, CategoryModel>
{
}
