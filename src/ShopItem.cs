/*
 * Contract for shop entries that render themselves from store data and game parameters.
 */
using UnityEngine;

public interface ShopItem {
	void Render(StoreParameters.Data description, GameParameters parameters);
}
