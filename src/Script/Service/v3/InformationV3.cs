/*
 * Serves information notices to app users. Each method takes an app-encrypted JSON string,
 * decrypts it with Secure.DecryptAPP, deserializes it, queries the database context, and fills the
 * instance's OutputModel with a status, a message and, on success, app-encrypted JSON.
 * getLatestInformation returns the newest active notice only while the user's flag row says it has
 * not been shown; flagShownInformation and flagReadInformation set the shown and read flags on
 * that same per-user row with a timestamp. All methods write into one shared OutputModel, so a
 * field a call leaves unset keeps whatever an earlier call on the instance put there.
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
    public class InformationV3 : IInformationV3
    {
        /// <summary>
        /// Created with the instance and used by every method, so SaveChanges in the flag methods
        /// commits whatever this context is tracking.
        /// </summary>
        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// Shared result object returned by reference from every method; failure paths set only
        /// Status and Message, so Data can still hold encrypted output from an earlier successful
        /// call.
        /// </summary>
        OutputModel op = new OutputModel();

        public OutputModel getLatestInformation(string data)
        {
            try
            {
                // Checked before decryption; a null or empty request returns FAILED with
                // GENERAL_ERROR and clears Data.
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
                tblM_User user = JsonConvert.DeserializeObject<tblM_User>(data);

                // Picks the single active notice with the latest DateCreated; when no notice is
                // active, FirstOrDefault yields null and the "No active information" branch runs.
                tblT_Information Inf = db.tblT_Information.Where(p => p.isActive == Flag.ACTIVE).OrderByDescending(p => p.DateCreated).FirstOrDefault();

                if (Inf != null)
                {
                    // A notice counts as meant for a user only when a flag row links that user to
                    // it; an active notice with no row for this user ends in "No active
                    // information for this user".
                    tblT_Information_Flag flag = db.tblT_Information_Flag.Where(p => p.UserID == user.UserID && p.InformationID == Inf.ID).FirstOrDefault();

                    if (flag != null)
                    {
                        // The notice is returned only while isShown is NOTACTIVE; once
                        // flagShownInformation has set it to ACTIVE, later calls take the else
                        // branch and get FAILED.
                        if (flag.isShown == Flag.NOTACTIVE)
                        {
                            op.Message = "Success get latest information";
                            // The table entity itself is serialized, so the app receives every
                            // column of the notice row, encrypted with Secure.EncryptAPP.
                            op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(Inf, Newtonsoft.Json.Formatting.None));
                            op.Status = Message.SUCCESS;
                        }
                        else
                        {
                            op.Message = "Latest information already show to this user";
                            op.Status = Message.FAILED;
                            
                        }
                    }
                    else
                    {
                        op.Message = "No active information for this user";
                        op.Status = Message.FAILED;
                    }
                    
                }
                else
                {
                    op.Message = "No active information";
                    op.Status = Message.FAILED;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including from decryption, deserialization or the query, ends
                // here with ERROR status and the exception text; Data is not cleared.
                op.Message = ex.Message;
                op.Status = Message.ERROR;
            }

            return op;
        }

        /// <summary>
        /// Returns every active notice from the vw_Information view that belongs to the decrypted
        /// user, newest first, as one encrypted JSON list.
        /// </summary>
        public OutputModel getAllInformation(string data)
        {
            try
            {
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
                tblM_User user = JsonConvert.DeserializeObject<tblM_User>(data);

                // ToList runs the query at once; a user with no matching active rows gets an empty
                // list and so the FAILED branch.
                List<vw_Information> Inf = db.vw_Information.Where(p => p.isActive == Flag.ACTIVE && p.UserID == user.UserID).OrderByDescending(p => p.DateCreated).ToList();

                if (Inf.Count != 0)
                {
                    op.Message = "Success get latest information";
                    op.Data = Secure.EncryptAPP(JsonConvert.SerializeObject(Inf, Newtonsoft.Json.Formatting.None));
                    op.Status = Message.SUCCESS;

                }
                else
                {
                    op.Message = "No information";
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

        /// <summary>
        /// Expects JSON shaped like a vw_Information row; only its InformationID and UserID are
        /// used to find the flag row.
        /// </summary>
        public OutputModel flagShownInformation(string data)
        {
            try
            {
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
                vw_Information Inf = JsonConvert.DeserializeObject<vw_Information>(data);

                // Looks the notice up by ID only, so an inactive notice can still be flagged here.
                tblT_Information tblInf = db.tblT_Information.Where(p => p.ID == Inf.InformationID).FirstOrDefault();

                if (tblInf != null)
                {
                    tblT_Information_Flag flag = db.tblT_Information_Flag.Where(p => p.UserID == Inf.UserID && p.InformationID == tblInf.ID).FirstOrDefault();
                    if (flag != null)
                    {
                        // The flag flips at most once: the first call sets isShown and DateShown,
                        // and any later call for the same user and notice returns FAILED without
                        // changing DateShown.
                        if (flag.isShown == Flag.NOTACTIVE)
                        {
                            flag.isShown =  Flag.ACTIVE;
                            flag.DateShown = DateTime.Now;
                            // Persists the change to the tracked flag entity; until this call the
                            // new isShown and DateShown exist only in memory.
                            db.SaveChanges();

                            op.Message = "Success set isShown";
                            op.Status = Message.SUCCESS;
                        }
                        else
                        {
                            op.Message = "Latest information already show to this user";
                            op.Status = Message.FAILED;
                        }
                    }
                    else
                    {
                        op.Message = "No active information for this user";
                        op.Status = Message.FAILED;
                    }

                }
                else
                {
                    op.Message = "No information";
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

        /// <summary>
        /// Mirrors flagShownInformation but works on isRead and DateRead; the two flags are
        /// independent, so a notice can be marked read without first being marked shown.
        /// </summary>
        public OutputModel flagReadInformation(string data)
        {
            try
            {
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
                vw_Information Inf = JsonConvert.DeserializeObject<vw_Information>(data);

                tblT_Information tblInf = db.tblT_Information.Where(p => p.ID == Inf.InformationID).FirstOrDefault();

                if (tblInf != null)
                {
                    tblT_Information_Flag flag = db.tblT_Information_Flag.Where(p => p.UserID == Inf.UserID && p.InformationID == tblInf.ID).FirstOrDefault();
                    if(flag != null)
                    {
                        // As with the shown flag, only the first call records DateRead; repeats
                        // return FAILED and leave the stored time as it was.
                        if (flag.isRead == Flag.NOTACTIVE)
                        {
                            flag.isRead = Flag.ACTIVE;
                            flag.DateRead = DateTime.Now;
                            // Commits the read flag and its timestamp through the shared context.
                            db.SaveChanges();

                            op.Message = "Success set isRead";
                            op.Status = Message.SUCCESS;
                        }
                        else
                        {
                            op.Message = "Latest information already read for this user";
                            op.Status = Message.FAILED;
                        }
                    }
                    else
                    {
                        op.Message = "No active information for this user";
                        op.Status = Message.FAILED;
                    }

                    
                }
                else
                {
                    op.Message = "No information";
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
