/*
 * Describes a disbursement option for a country. It links by ID to a method, a type and a
 * provider, and stores the type and provider names beside those IDs. It also holds a description,
 * an active flag, and created, updated and deleted audit fields.
 */
using System;

namespace Talberex.Int
{
    public class vw_Disbursement
    {
        public vw_Disbursement() { }

        public string ID { get; set; }
        public Nullable<long> CountryID { get; set; }
        public string CountryName { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// DisbursementMethodID, DisbursementTypeID and DisbursementProviderID have the same names
        /// and string type as the key fields of vw_Disbursement_Method.
        /// </summary>
        public string DisbursementMethodID { get; set; }
        public string DisbursementTypeID { get; set; }
        public string DisbursementType { get; set; }
        public string DisbursementProviderID { get; set; }
        public string DisbursementProvider { get; set; }
        public string Description { get; set; }
        public Nullable<int> isActive { get; set; }
        public Nullable<System.DateTime> DateCreated { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedByName { get; set; }
        public Nullable<System.DateTime> DateDeleted { get; set; }
        public string DeletedBy { get; set; }
        public string DeletedByName { get; set; }
        public Nullable<System.DateTime> DateUpdated { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedByName { get; set; }
    }
}
