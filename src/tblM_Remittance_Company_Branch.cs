/*
 * Holds a branch ID and the CompanyID of the company that owns it.
 */
using System;

namespace Talberex.Int
{
    public class tblM_Remittance_Company_Branch
    {
        public string ID { get; set; }
        public string CompanyID { get; set; }
    }
}
