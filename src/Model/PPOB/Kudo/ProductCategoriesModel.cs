/*
 * One category in the catalog, holding its product groups. It sits under
 * GeneralResponseModel.product_categories.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.PPOB.Kudo
{
    public class ProductCategoriesModel
    {
        public string product_category { get; set; }
        public int product_category_id { get; set; }

        public List<ProductGroupsModel> product_groups { get; set; }
    }
}
