/*
 * Base for a shop entry: Render shows the icon sprite at its pixel size and fills title and
 * description only when the data is a BaseConsumable. Subclasses extend Render and invoke onBuy to
 * run a purchase.
 */
using UnityEngine;
using System;



public abstract class BaseShopItem : MonoBehaviour, ShopItem
{
	[SerializeField]
	protected UISprite icon;
	[SerializeField]
	protected UILabel labelTitle;
	[SerializeField]
	protected UIButtonMessage buttonBuy;
	[SerializeField]
	protected UILabel labelDescription;

	public Action<string, int, Action> onBuy;

    virtual public void Render(StoreParameters.Data description, GameParameters parameters)
	{
		icon.spriteName = description.IconName;
		icon.MakePixelPerfect();

        StoreParameters.BaseConsumable item = description as StoreParameters.BaseConsumable;

        if (item != null)
        {
            labelTitle.text = item.title;
            labelDescription.text = item.description;
        }
    }
}
