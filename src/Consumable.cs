/*
 * Shop entry for a consumable whose owned count is an int field of parameters.inParameters, named
 * by consumable.binding and reached through reflection. The price doubles with each unit owned.
 * The buy button passes that price to onBuy, and the count is raised only when onBuy invokes the
 * completion callback it receives.
 */
using UnityEngine;
using System.Reflection;

public class Consumable : BaseShopItem {

	[SerializeField]
	protected UILabel labelAmount;
	[SerializeField]
	protected UILabel labelPrice;
	[SerializeField]
	protected UISprite fullIcon;

	public override void Render(StoreParameters.Data description, GameParameters parameters)
	{
		base.Render (description, parameters);

		StoreParameters.Consumables consumable = description as StoreParameters.Consumables;
		
		if (consumable != null)
		{
			FieldInfo info = parameters.inParameters.GetType().GetField(consumable.binding);

			if (info.FieldType == typeof(int))
			{
				int value = (int)info.GetValue(parameters.inParameters);

				// The price is the base times two to the owned count, so a base of 100 with 3
				// owned shows 800.
				labelPrice.text = string.Format("{0:n0}",consumable.price * Mathf.Pow(2, value));
				labelAmount.text = "x" + value;

				if (ReachedMax(value, consumable))
					fullIcon.enabled = true;
				else
					fullIcon.enabled = false;
			}
			
			buttonBuy.OnReleased = () => {

				int currentValue = (int)info.GetValue(parameters.inParameters);

					onBuy(consumable.description, Mathf.FloorToInt(consumable.price * Mathf.Pow(2, currentValue)), () => {
					
						// With max 5 and a base of 100, buying at count 3 shows the next price,
						// 1600. Buying at count 4 reaches max and shows Max.
						if (currentValue < consumable.max - 1)
						{
							labelPrice.text = string.Format("{0:n0}",consumable.price * Mathf.Pow(2, currentValue + 1));
						}
						else
						{
							labelPrice.text = "Max";
						}

						if (info.FieldType == typeof(int))
						{
							int value = (int)info.GetValue(parameters.inParameters) + 1;
							info.SetValue(parameters.inParameters, value);
							labelAmount.text = "x" + value;

							if (ReachedMax(value, consumable))
								fullIcon.enabled = true;
							else
								fullIcon.enabled = false;
						}
				});

			};
		}
	}
	
	/// <summary>
	/// This has side effects. At max it disables the button's collider, empties its handler and
	/// hides it; below max it shows the button again.
	/// </summary>
	protected bool ReachedMax(int currentValue, StoreParameters.Consumables consumable)
	{
		if (currentValue == consumable.max)
		{
			UIImageButton imageButton = buttonBuy.GetComponent<UIImageButton>();
			imageButton.collider.enabled = false;
			buttonBuy.OnReleased = () => {};
			buttonBuy.gameObject.SetActive(false);
			return true;
		}
		else
		{
			buttonBuy.gameObject.SetActive(true);
			return false;
		}
	}
}
