/*
 * A single row of the price breakdown that copies a name and two price strings into its three
 * labels, where callers pass "-" for empty cells.
 */
using UnityEngine;

namespace CyneRa.Legacy
{

    public class HeroLookPartPriceItem : MonoBehaviour
    {
        [SerializeField] private UILabel _nameLabel;
        [SerializeField] private UILabel _myPriceLabel;
        [SerializeField] private UILabel _otherPriceLabel;

        public void InitPriceItem(string name, string myPrice, string otherPrice)
        {
            _nameLabel.text = name;
            _myPriceLabel.text = myPrice;
            _otherPriceLabel.text = otherPrice;
        }
    }
}
