/*
 * Holds one country assignment: a string ID, a nullable long CountryID, an int active flag and
 * creation and deletion audit fields, with no logic.
 */
using System;

namespace Talberex.Int
{
    public class tblM_User_Country
    {
        public string ID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public string DeletedBy { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
    }
}
