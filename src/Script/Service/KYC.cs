/*
 * Serves KYC data from the database. getKYCOption returns the active verification options as a
 * JSON string, and addKYC validates a user's submission and stores it as a pending record. Both
 * methods share one entity context and one OutputModel held in fields, fill in Message, Status and
 * sometimes Data, and then return that same object. Status is "success", "failed" for an empty
 * result or rejected input, or "error" with the exception message when anything throws.
 */
namespace Talberex.Int.Script.Service
{
    using Talberex.Int.Model.Service;
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using Talberex.Int.Model;
    using Newtonsoft.Json;
    using Talberex.Sec;
    using System.Data.SqlClient;
    public class KYC : IKYC
    {
        /// <summary>
        /// Created once per KYC instance, so every call on that instance goes through the same
        /// context and its change tracking.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Every call returns this same object. Message and Status are overwritten each time but
        /// Data is set only on success, so after a failed call it still holds whatever an earlier
        /// call put there.
        /// </summary>
        OutputModel op = new OutputModel();
        public void KYCOptionModel(tblM_User_KYC_Option r)
        {

        }

        public OutputModel getKYCOption()
        {
            try
            {
                // Only rows whose isActive equals Flag.ACTIVE are listed. An empty list is
                // reported as failed, not as success with an empty JSON array.
                List<tblM_User_KYC_Option> list = db.tblM_User_KYC_Option.Where(p => p.isActive == Flag.ACTIVE).ToList();
                if (list.Count > 0)
                {
                    op.Message = "Success get KYC option list";
                    op.Data = JsonConvert.SerializeObject(list, Formatting.None);
                    op.Status = "success";
                }
                else
                {
                    op.Message = "No KYC option found.";
                    op.Status = "failed";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel addKYC(tblM_User_KYC kyc)
        {
            try
            {
                // Fields are checked in order and the first empty one decides the message, so a
                // submission missing both UserID and SelfieURL reports only the UserID error.
                if (kyc.UserID == null || kyc.UserID == "")
                {
                    op.Message = "UserID cannot be empty";
                    op.Status = "failed";
                    return op;
                }
                else if (kyc.KYCID == null || kyc.KYCID == 0)
                {
                    op.Message = "KYCID cannot be empty";
                    op.Status = "failed";
                    return op;
                }
                else if (kyc.KYCValue == null || kyc.KYCValue == "")
                {
                    op.Message = "KYCValue cannot be empty";
                    op.Status = "failed";
                    return op;
                }
                else if (kyc.KYCURL == null || kyc.KYCURL  == "")
                {
                    op.Message = "KYCURL cannot be empty";
                    op.Status = "failed";
                    return op;
                }
                else if (kyc.KYCURL == null || kyc.KYCURL == "")
                {
                    op.Message = "KYCURL cannot be empty";
                    op.Status = "failed";
                    return op;
                }
                else if (kyc.SelfieURL == null || kyc.SelfieURL == "")
                {
                    op.Message = "SelfieURL cannot be empty";
                    op.Status = "failed";
                    return op;
                }
                else if (db.tblM_User.Where(p => p.UserID == kyc.UserID && p.isActive == Flag.ACTIVE && p.isVerified == Flag.ACTIVE && p.isBanned == Flag.NOTACTIVE).FirstOrDefault() == null)
                {
                    op.Message = "User is not found";
                    op.Status = "failed";
                    return op;
                }
                else
                {
                    // A new submission starts as neither approved nor rejected, with a fresh GUID
                    // string as its ID and the server's local time as its registration date.
                    kyc.ID = Guid.NewGuid().ToString();
                    kyc.isApproved = Flag.NOTACTIVE;
                    kyc.isRejected = Flag.NOTACTIVE;
                    kyc.DateRegistered = DateTime.Now;
                    db.tblM_User_KYC.Add(kyc);
                    db.SaveChanges();
                    op.Message = "Success add KYC verification";
                    op.Status = "success";
                }
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
