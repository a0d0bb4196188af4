/*
 * Plain data holder linking a design to its part meshes, total price and not-for-sale flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CyneRa.Legacy
{

    public class HeroLookPriceInfo 
    {
        public DesignInfo designInfo;
        public int totalPrice;
        public List<DataModelMesh> partsInfo;
        public bool hasNotForSalePart;
    }
}
