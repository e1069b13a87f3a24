/*
 * Records a hit on a tracking token. It finds the active tblT_Tracker_URL row for the token,
 * increments its Count, logs the caller's IP and MAC addresses in tblH_Tracker_URL, and returns
 * the row's URL in Data. The entity context and the OutputModel are fields reused across calls on
 * the same instance.
 */
namespace Talberex.Int.Script.Service
{
    using Talberex.Int.Model.Service;
    using System;
    using System.Linq;
    using Talberex.Int.Model;
    using System.Data.SqlClient;

    public class Tracker : ITracker
    {

        TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

        OutputModel op = new OutputModel();

        public OutputModel addTrackerURL(String token)
        {
            try
            {
                // Only the empty string is rejected here. Any other token that matches no active
                // row gets "Token is not found".
                if (token == "")
                {
                    op.Message = "Token null";
                    op.Status = "failed";
                    return op;
                }

                tblT_Tracker_URL result = db.tblT_Tracker_URL.Where(p => p.Token == token && p.isActive == Flag.ACTIVE).FirstOrDefault();
                if (result == null)
                {
                    op.Message = "Token is not found";
                    op.Status = "failed";
                    return op;
                }

                result.Count = result.Count + 1;
                // The count is saved before the history row is added, so a failure while saving
                // the history row still leaves the incremented count in place and returns error.
                db.SaveChanges();
                tblH_Tracker_URL history = new tblH_Tracker_URL();
                history.ID = Guid.NewGuid().ToString();
                history.TrackerID = result.ID;
                history.IPAddress = Utils.GetUserIP();
                history.MACAddress = Utils.GetUserMAC();
                history.DateCreated = DateTime.Now;
                db.tblH_Tracker_URL.Add(history);
                db.SaveChanges();

                op.Message = "Success update token count";
                op.Data = result.URL;
                op.Status = "success";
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
