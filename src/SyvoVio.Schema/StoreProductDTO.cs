/*
 * One imported product row with every field, price included, kept as text; productProperties
 * starts as an empty list, so it can be enumerated or added to without a null check.
 */
using System.Collections.Generic;

namespace SyvoVio.Schema
{
    public class StoreProductDTO
    {
        public string code { get; set; }
        public string name { get; set; }
        public string barCode { get; set; }
        public string sellPrice { get; set; }
        public string saleUnit { get; set; }
        public string itemCode { get; set; }
        public string traceCode { get; set; }
        public List<ProductPropertyDTO> productProperties { get; set; } = new List<ProductPropertyDTO>();
    }
}
