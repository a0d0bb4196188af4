namespace CyneRa.Legacy
{
    public enum SellType
    {
        /// <summary>
        /// The stored value depends on this order: NotDecide 0, NotForSale 1, ForSale 2.
        /// </summary>
        NotDecide, NotForSale, ForSale //DO NOT CHANGE ORDER
    }
}
