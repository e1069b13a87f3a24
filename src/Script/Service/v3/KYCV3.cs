/*
 * Handles KYC options and KYC submissions with the same decrypt, deserialize, query and encrypt
 * steps as the other v3 services, writing results into the instance's shared OutputModel.
 * getKYCOption and checkKYC both take no input and return every active option row as encrypted
 * JSON. addKYC checks a submitted tblM_User_KYC record field by field, confirms the user may
 * submit, then inserts the record as pending with a new GUID id and a registration time.
 * KYCOptionModel has an empty body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.ServiceModel;
using System.Web;
using Newtonsoft.Json;
using Talberex.Sec;
using Talberex.Int.Model.Service;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Service.v3
{
    public class KYCV3 : IKYCV3
    {
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        OutputModel op = new OutputModel();

        public void KYCOptionModel(tblM_User_KYC_Option r)
        {

        }

        public OutputModel getKYCOption()
        {
            try
            {
                // Loads all active option rows; their order is whatever the database returns,
                // since no ordering is applied.
                List<tblM_User_KYC_Option> options = db.tblM_User_KYC_Option.Where(p => p.isActive == Flag.ACTIVE).ToList();

                // An empty option table, or one with no active rows, gives FAILED and leaves Data
                // unchanged.
                if (options.Count > 0)
                {
                    op.Message = "Success get KYC option list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(options, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No KYC option found.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        public OutputModel addKYC(string data)
        {
            try
            {
                // A null or empty request stops before decryption with FAILED, GENERAL_ERROR and
                // Data set to null.
                if (data == null || data == "")
                {
                    op.Status = Message.FAILED;
                    op.Message = Message.GENERAL_ERROR;
                    op.Data = null;

                    return op;
                }

                // DECRYPT DATA
                data = Secure.DecryptAPP(data);

                // CONVERT TO OBJECT
                tblM_User_KYC r = JsonConvert.DeserializeObject<tblM_User_KYC>(data);

                // Checks run in this order and the first empty field returns its own message; for
                // example, a request with both KYCValue and SelfieURL empty gets only "KYCValue
                // cannot be empty".
                if(r.UserID == null || r.UserID == "")
                {
                    op.Message = "UserID cannot be empty";
                    op.Status = Message.FAILED;

                    return op;
                }

                // KYCID is compared with both null and 0, so an id of 0 is rejected the same way
                // as a missing one.
                if (r.KYCID == null || r.KYCID == 0)
                {
                    op.Message = "KYCID cannot be empty";
                    op.Status = Message.FAILED;

                    return op;
                }

                if (r.KYCValue == null || r.KYCValue == "")
                {
                    op.Message = "KYCValue cannot be empty";
                    op.Status = Message.FAILED;

                    return op;
                }

                if (r.KYCURL == null || r.KYCURL == "")
                {
                    op.Message = "KYCURL cannot be empty";
                    op.Status = Message.FAILED;

                    return op;
                }

                if (r.KYCURL == null || r.KYCURL == "")
                {
                    op.Message = "KYCURL cannot be empty";
                    op.Status = Message.FAILED;

                    return op;
                }

                if (r.SelfieURL == null || r.SelfieURL == "")
                {
                    op.Message = "SelfieURL cannot be empty";
                    op.Status = Message.FAILED;

                    return op;
                }


                // CHECK USER
                tblM_User user = db.tblM_User.Where(p => p.UserID == r.UserID && p.isActive == Flag.ACTIVE && p.isVerified == Flag.ACTIVE && p.isBanned == Flag.NOTACTIVE).FirstOrDefault();

                // Only a user who is active, verified and not banned passes; any other user, even
                // one whose row exists, gets "User is not found" and nothing is inserted.
                if (user == null)
                {
                    op.Message = "User is not found";
                    op.Status = Message.FAILED;
                }
                else
                {
                    // The server always assigns a new GUID string as ID, replacing any ID the
                    // client sent, and marks the record neither approved nor rejected, which is
                    // its pending state.
                    r.ID = Guid.NewGuid().ToString();
                    r.isApproved = Flag.NOTACTIVE;
                    r.isRejected = Flag.NOTACTIVE;
                    r.DateRegistered = DateTime.Now;
                    db.tblM_User_KYC.Add(r);
                    // Inserts the submission; nothing here stops one user from adding several KYC
                    // records, since no existing record is looked up first.
                    db.SaveChanges();

                    op.Message = "Success add KYC verification";
                    op.Status = Message.SUCCESS;
                }

            }
            catch (Exception ex)
            {
                // Exceptions from decryption, deserialization or the insert end here with ERROR
                // and the exception text.
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }

        /// <summary>
        /// Despite its name, this runs the same query as getKYCOption and returns the active option
        /// list, not any user's KYC status.
        /// </summary>
        public OutputModel checkKYC()
        {
            try
            {
                List<tblM_User_KYC_Option> options = db.tblM_User_KYC_Option.Where(p => p.isActive == Flag.ACTIVE).ToList();

                if (options.Count > 0)
                {
                    op.Message = "Success get KYC option list";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(options, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;
                }
                else
                {
                    op.Message = "No KYC option found.";
                    op.Status = Message.FAILED;
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;

        }
    }
}
