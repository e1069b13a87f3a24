/*
 * Root of the product catalog: a product type holds categories, each category holds groups, and
 * each group holds a product list.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.PPOB.Kudo
{
    public class GeneralResponseModel
    {
        public string product_type { get; set; }
        public int product_type_id { get; set; }

        public List<ProductCategoriesModel> product_categories { get; set; }
    }
}
