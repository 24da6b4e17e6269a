/*
 * Plain holder of pricing values; the strings start as String.Empty and the decimals at 0, so
 * unassigned fields are empty, not null.
 */
using System;

namespace WcfNoMoreAds
{
    public class PriceParams
    {
        
        public decimal actualPrice;
        public decimal salePrice;
        public string continet=String.Empty;
        public string country = String.Empty;
        public string currency=String.Empty;
        public string pid=String.Empty;
        public string ccode = String.Empty;
        public decimal freeproductprice;
    }
}
