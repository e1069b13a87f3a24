/*
 * Holds an operator with its group, name, image, active flag and creation time. NominalList nests
 * the operator's product rows directly inside it.
 */
using System;
using System.Collections.Generic;

namespace Talberex.Int
{
    public class tblM_Product_PaketData_Operator
    {
        public string ID { get; set; }
        public string GroupID { get; set; }
        public string Operator { get; set; }
        public string ImageURL { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public List<tblM_Product_PaketData> NominalList { get; set; }
    }
}
