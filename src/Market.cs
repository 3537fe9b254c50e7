/*
 * Prices an item at this market from a shared price table, scaled by how much of it the market's
 * inventory holds, with optional markups.
 */
using UnityEngine;

public class Market : MonoBehaviour
{
    public void Awake()
    {
        if (!CompareTag("Storehouse"))
        {
            // Markets not tagged Storehouse are retagged with the faction of the Town above them.
            tag = "Market - " + GetComponentInParent<Town>().faction;
        }
    }

    public int GetMarketPrice(string _item, bool _markup = false, bool _getBase = false, bool _baseMarkup = false)
    {
        Inventory inventory = GetComponent<Inventory>();
        float quantity = 0;
        quantity = inventory.CheckItemCount(_item);
        int marketPrice = 0;
        if (Util.eachProduct.Contains(_item))
        {
            marketPrice = int.Parse(Util.eachPrice[Util.eachProduct.IndexOf(_item)]);
        }
        if (marketPrice <= 0)
        {
            marketPrice = 0;
        }
        // With _getBase, stock is ignored; the base markup adds a third using integer division, so
        // 10 becomes 13.
        if (_getBase)
        {
            if (_baseMarkup)
            {
                marketPrice = marketPrice + (marketPrice / 3);
            }
            return marketPrice;
        }
        // The price falls as stock rises. With base 10 and 40 in stock, 1/(40/20) × 10 = 5, which
        // is clamped to 5..15, and the markup makes it 5.75, returned as 6. Zero stock gives
        // infinity, which the clamp caps at 1.5 × base.
        float calcPrice = (1/(quantity/20)) * marketPrice;
        calcPrice = Mathf.Clamp(calcPrice, marketPrice / 2, marketPrice * 1.5f);
        if (_markup)
        {
            calcPrice *= 1.15f;
        }
        // An item missing from the price table with no stock gives infinity times 0, which is NaN.
        if (calcPrice <= 0 || float.IsNaN(calcPrice))
        {
            calcPrice = 0;
        }
        return Mathf.RoundToInt(calcPrice);
    }
}
