/*
 * A product group under a category, with its type, image, a list of prefix strings, and the
 * products it offers. product_prefix holds strings, so prefixes are kept as text, not numbers.
 */
using System.Collections.Generic;

namespace Talberex.Int.Model.PPOB.Kudo
{
    public class ProductGroupsModel
    {
        public string product_group { get; set; }
        public int product_group_id { get; set; }
        public string product_group_type { get; set; }
        public int product_group_type_id { get; set; }
        public List<string> product_prefix { get; set; }
        public string product_image { get; set; }

        public List<ProductListModel> product_list { get; set; }
    }
}
