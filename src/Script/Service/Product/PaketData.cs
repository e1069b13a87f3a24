/*
 * Imports a data-package catalogue from the Kudo service into local operator, prefix and product
 * tables, serves the stored products for a phone number's prefix, places purchases, and queries or
 * reconciles transaction status. Catalogue groups come back as JSON in KudoResponseModel.data, are
 * deserialized into ProductGroupsModel, and are written row by row: operator first, then its
 * prefixes and products, each saved at once. Purchases and status checks go straight to the
 * provider and map its response code into the shared OutputModel. The batch reconciler moves
 * locally "processed" transactions to "completed" or "failed" and requests a refund on failure.
 * Every method writes into one db context and one op field, so any op field a call does not set
 * keeps its value from an earlier call on the same instance.
 */
#region Using

using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Talberex.Int.Model.Service;
using Talberex.Int.Script.PPOB;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Web;

#endregion

namespace Talberex.Int.Script.Service.Product
{
    /// <summary>
    /// Instance methods report through the op field; the void methods leave their result only
    /// there.
    /// </summary>
    public class PaketData : IPaketData
    {
        #region property

        /// <summary>
        /// Opened once per instance from KeyModel.DB_CONNECTION_STRING and used by every method, so
        /// entities loaded in one call stay tracked for later calls on the same instance.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

        /// <summary>
        /// Each method overwrites Status and Message here and returns or keeps this same field
        /// rather than building a new result.
        /// </summary>
        private OutputModel op = new OutputModel();

        #endregion

        #region callback

        /// <summary>
        /// This method and the two after it have empty bodies, so calling them has no effect.
        /// </summary>
        public void ProductListModel(tblM_Product_Pulsa r)
        {
        }

        public void operatorModel(tblM_Product_PaketData_Operator r)
        {
        }
        public void statusAirtimeResponseModel(StatusAirtimeResponseModel r)
        {
        }
        #endregion

        #region method

        /// <summary>
        /// Imports every group listed in the KUDO_GROUP_ID_PAKETDATA app setting and reports only
        /// through op, returning nothing. A missing setting throws on ToString and ends in the
        /// catch with status "error".
        /// </summary>
        public void setInitialPaketDataListFromKUDO()
        {
            // Each row is saved as soon as it is added, so an exception partway through leaves
            // every earlier insert in the database while op reports only the exception message.
            try
            {
                // Counters cover only new rows: for example, a group whose operator, 3 prefixes
                // and 12 products already exist adds 0 to all three.
                int addedGid = 0, addedPrefix = 0, addedList = 0;
                // get data from config
                string[] groupIDs = ConfigurationManager.AppSettings["KUDO_GROUP_ID_PAKETDATA"].ToString().Split(',');

                // do foreach to add service
                foreach (string groupID in groupIDs)
                {
                    // Split entries are not trimmed, so "10, 11" passes " 11" with its leading
                    // space to the provider.
                    KudoResponseModel response = Script.PPOB.Kudo.productCatalogByGroupID(groupID);
                    // Only code 9000 is imported; any other code skips that group with no entry in
                    // the message.
                    if (response.code == 9000)
                    {
                        // Matches the product name case-insensitively on the lowered value; if no
                        // such product exists, ProductID is null on every inserted package.
                        string productID = db.tblM_Product
                            .Where(p => p.Product.ToLower() == "paket data")
                            .Select(p => p.ProductID)
                            .FirstOrDefault();

                        // deserialize object
                        ProductGroupsModel prep = JsonConvert.DeserializeObject<ProductGroupsModel>(response.data.ToString());

                        // product_group_id is compared as text because GroupID is stored as a
                        // string.
                        string gid = prep.product_group_id.ToString();
                        // add product_group
                        if (db.tblM_Product_PaketData_Operator
                            .Where(p => p.GroupID == gid)
                            .FirstOrDefault() == null)
                        {
                            // A new operator is active at once and takes its name and image from
                            // the group.
                            tblM_Product_PaketData_Operator o = new tblM_Product_PaketData_Operator();
                            o.ID = Guid.NewGuid().ToString();
                            o.GroupID = gid;
                            o.isActive = 1;
                            o.DateCreated = DateTime.Now;
                            o.Operator = prep.product_group;
                            o.ImageURL = prep.product_image;
                            db.tblM_Product_PaketData_Operator.Add(o);
                            db.SaveChanges();

                            // Counts the operator only when its GroupID was absent; a re-run with
                            // a known GroupID adds nothing here.
                            addedGid = addedGid + 1;
                        }

                        // get Operator
                        tblM_Product_PaketData_Operator Operator = db.tblM_Product_PaketData_Operator
                            .Where(p => p.Operator == prep.product_group)
                            .FirstOrDefault();

                        // add prefix
                        if (prep.product_prefix != null)
                        {
                            // Prefixes and products attach to the operator found by name (Operator
                            // equal to product_group), not by GroupID, so two operators with the
                            // same name resolve to the first one returned.
                            for (int j = 0; j < prep.product_prefix.Count; j++)
                            {
                                string prefix = prep.product_prefix[j];
                                // Prefix uniqueness is global: a prefix already stored under any
                                // operator is skipped and stays with that operator.
                                if (db.tblM_Product_PaketData_Operator_Prefix
                                    .Where(p => p.Prefix == prefix)
                                    .FirstOrDefault() == null)
                                {
                                    tblM_Product_PaketData_Operator_Prefix oc = new tblM_Product_PaketData_Operator_Prefix();
                                    oc.ID = Guid.NewGuid().ToString();
                                    oc.OperatorID = Operator.ID;
                                    oc.isActive = 1;
                                    oc.DateCreated = DateTime.Now;
                                    oc.Prefix = prefix;
                                    // Each prefix row repeats the group's image rather than having
                                    // its own.
                                    oc.ImageURL = prep.product_image;
                                    db.tblM_Product_PaketData_Operator_Prefix.Add(oc);
                                    db.SaveChanges();

                                    addedPrefix = addedPrefix + 1;
                                }
                            }
                        }

                        // add product_list
                        if (prep.product_list.Count > 0)
                        {
                            // Product rows are keyed by product_code; an existing code is never
                            // updated, so later catalogue changes to price, name or status do not
                            // reach stored rows.
                            for (int j = 0; j < prep.product_list.Count; j++)
                            {
                                string code = prep.product_list[j].product_code;
                                if (db.tblM_Product_PaketData
                                    .Where(p => p.Code == code)
                                    .FirstOrDefault() == null)
                                {
                                    tblM_Product_PaketData product = new tblM_Product_PaketData();
                                    product.PaketDataID = Guid.NewGuid().ToString();
                                    product.ProductID = productID;
                                    // Every imported package gets CountryID 103 regardless of the
                                    // group.
                                    product.CountryID = 103;
                                    product.OperatorID = Operator.ID;
                                    product.Name = prep.product_list[j].product_name;
                                    product.Description = prep.product_list[j].product_description;
                                    product.Nominal = prep.product_list[j].product_nominal;
                                    product.Code = prep.product_list[j].product_code;
                                    product.Price = prep.product_list[j].product_price;
                                    product.PriceB2B = prep.product_list[j].product_b2b_price;
                                    // Customer and partner-to-customer prices are both
                                    // product_price here, with a zero admin fee copied to the
                                    // partner fee.
                                    product.PricePartnerToCustomer = prep.product_list[j].product_price;
                                    product.AdminFee = 0;
                                    product.AdminFeePartner = product.AdminFee;
                                    // Only the exact, case-sensitive text "Active" gives isActive
                                    // 1; "active" or a null status stores 0.
                                    if (prep.product_list[j].product_status == "Active")
                                    {
                                        product.isActive = 1;
                                    }
                                    else
                                    {
                                        product.isActive = 0;
                                    }
                                    product.DateCreated = DateTime.Now;
                                    db.tblM_Product_PaketData.Add(product);
                                    db.SaveChanges();

                                    addedList = addedList + 1;
                                }
                            }
                        }
                    }
                }
                // Reports success even when some groups returned a non-9000 code, for example
                // "Success get group : 1, prefix : 4, list : 20".
                op.Status = "success";
                op.Message = "Success get group : " + addedGid + ", prefix : " + addedPrefix + ", list : " + addedList;
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
        }
        /// <summary>
        /// Imports a single group by id with the same steps as the app-setting import, differing
        /// only in how price and admin fee are derived, and returns op.
        /// </summary>
        public OutputModel setInitialPaketDataListFromKUDOByGroupID(string id)
        {
            try
            {
                int addedGid = 0, addedPrefix = 0, addedList = 0;

                // The id is sent to the provider as given, without trimming or validation.
                KudoResponseModel response = Script.PPOB.Kudo.productCatalogByGroupID(id);
                if (response.code == 9000)
                {
                    // A null ProductID results when no product named "paket data" exists, and it
                    // is stored on every new package.
                    string productID = db.tblM_Product
                        .Where(p => p.Product.ToLower() == "paket data")
                        .Select(p => p.ProductID)
                        .FirstOrDefault();

                    // deserialize object
                    ProductGroupsModel prep = JsonConvert.DeserializeObject<ProductGroupsModel>(response.data.ToString());

                    // The text form of the group id is the dedupe key for operators.
                    string gid = prep.product_group_id.ToString();
                    // add product_group
                    if (db.tblM_Product_PaketData_Operator
                        .Where(p => p.GroupID == gid)
                        .FirstOrDefault() == null)
                    {
                        tblM_Product_PaketData_Operator o = new tblM_Product_PaketData_Operator();
                        o.ID = Guid.NewGuid().ToString();
                        o.GroupID = gid;
                        o.isActive = 1;
                        o.DateCreated = DateTime.Now;
                        o.Operator = prep.product_group;
                        o.ImageURL = prep.product_image;
                        db.tblM_Product_PaketData_Operator.Add(o);
                        db.SaveChanges();

                        addedGid = addedGid + 1;
                    }

                    // get Operator
                    tblM_Product_PaketData_Operator Operator = db.tblM_Product_PaketData_Operator
                        .Where(p => p.Operator == prep.product_group)
                        .FirstOrDefault();

                    // add prefix
                    if (prep.product_prefix != null)
                    {
                        // A null prefix list skips this block; the product list is read without
                        // that check.
                        for (int j = 0; j < prep.product_prefix.Count; j++)
                        {
                            string prefix = prep.product_prefix[j];
                            // A prefix already held by any operator is left where it is.
                            if (db.tblM_Product_PaketData_Operator_Prefix
                                .Where(p => p.Prefix == prefix)
                                .FirstOrDefault() == null)
                            {
                                tblM_Product_PaketData_Operator_Prefix oc = new tblM_Product_PaketData_Operator_Prefix();
                                oc.ID = Guid.NewGuid().ToString();
                                oc.OperatorID = Operator.ID;
                                oc.isActive = 1;
                                oc.DateCreated = DateTime.Now;
                                oc.Prefix = prefix;
                                oc.ImageURL = prep.product_image;
                                db.tblM_Product_PaketData_Operator_Prefix.Add(oc);
                                db.SaveChanges();

                                addedPrefix = addedPrefix + 1;
                            }
                        }
                    }

                    // add product_list
                    if (prep.product_list.Count > 0)
                    {
                        for (int j = 0; j < prep.product_list.Count; j++)
                        {
                            string code = prep.product_list[j].product_code;
                            // Existing codes are skipped, so a re-run never changes stored prices.
                            if (db.tblM_Product_PaketData
                                .Where(p => p.Code == code)
                                .FirstOrDefault() == null)
                            {
                                tblM_Product_PaketData product = new tblM_Product_PaketData();
                                product.PaketDataID = Guid.NewGuid().ToString();
                                product.ProductID = productID;
                                product.CountryID = 103;
                                product.OperatorID = Operator.ID;
                                product.Name = prep.product_list[j].product_name;
                                product.Description = prep.product_list[j].product_description;
                                product.Nominal = prep.product_list[j].product_nominal;
                                product.Code = prep.product_list[j].product_code;
                                // This import sets Price to the nominal and derives the admin fee
                                // as product_price minus product_nominal. For example, a price of
                                // 10500 and a nominal of 10000 give an AdminFee of 500. The import
                                // in setInitialPaketDataListFromKUDO
                                // sets Price to product_price with a zero fee, so the two imports
                                // store different prices for the same catalogue item.
                                product.Price = prep.product_list[j].product_nominal;
                                product.PriceB2B = prep.product_list[j].product_b2b_price;
                                product.PricePartnerToCustomer = prep.product_list[j].product_price;
                                // With a nominal above the price, for example price 9500 and
                                // nominal 10000, the fee is -500.
                                product.AdminFee = prep.product_list[j].product_price - prep.product_list[j].product_nominal;
                                // The partner fee mirrors the customer fee.
                                product.AdminFeePartner = product.AdminFee;
                                // Status must be exactly "Active" to mark the package active.
                                if (prep.product_list[j].product_status == "Active")
                                {
                                    product.isActive = 1;
                                }
                                else
                                {
                                    product.isActive = 0;
                                }
                                product.DateCreated = DateTime.Now;
                                db.tblM_Product_PaketData.Add(product);
                                db.SaveChanges();

                                addedList = addedList + 1;
                            }
                        }
                    }
                }
                // Message shows only newly inserted counts, so a repeat import of the same group
                // reads "group : 0, prefix : 0, list : 0".
                op.Status = "success";
                op.Message = "Success get group : " + addedGid + ", prefix : " + addedPrefix + ", list : " + addedList;
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            // Returns the shared op field, whose Data is not set by this method and keeps any
            // earlier value.
            return op;
        }
        /// <summary>
        /// Builds a four-character lookup key: the leading '0' plus the three characters after the
        /// first digit. "081234" gives "0812"; "81234" is first padded to "081234" and also gives
        /// "0812"; "6281234" becomes "06281234" and gives "0628". Input must have at least four
        /// characters, which getListByPrefix checks before calling.
        /// </summary>
        private string formatPrefix(string ph)
        {
            string r = "0";

            if (ph[0] != '0')
            {
                ph = r + "" + ph;
            }

            // Starts at 1 because index 0 is the '0' already in r.
            for (int i = 1; i < 4; i++)
            {
                r = r + ph[i].ToString();
            }
            return r;
        }
        /// <summary>
        /// Resolves a phone number to its operator through the stored prefixes and returns that
        /// operator with its active packages as JSON in op.Data.
        /// </summary>
        public OutputModel getListByPrefix(string phone)
        {
            // this is 3 chars prefix
            try
            {
                // A null phone throws here and ends in the catch with status "error"; three
                // characters or fewer return "failed" without touching the database.
                if (phone.Length < 4)
                {
                    op.Message = "Your phone number is too short";
                    op.Status = "failed";
                    return op;
                }

                // From here phone holds only the four-character key, not the number.
                phone = formatPrefix(phone);

                // Exact match on the stored prefix, so prefixes saved with any other length or
                // form never match.
                tblM_Product_PaketData_Operator_Prefix check = db.tblM_Product_PaketData_Operator_Prefix
                    .Where(p => p.Prefix == phone)
                    .FirstOrDefault();

                // No matching prefix returns "failed" with the message "Operator tidak ditemukan".
                if (check == null)
                {
                    op.Message = "Operator tidak ditemukan";
                    op.Status = "failed";
                    return op;
                }

                // The prefix row's OperatorID selects the operator; a missing operator row makes
                // the assignment below throw and the method report "error".
                tblM_Product_PaketData_Operator paketDataOperator = db.tblM_Product_PaketData_Operator
                    .Where(p => p.ID == check.OperatorID)
                    .FirstOrDefault();

                // Only packages with isActive 1 are returned, cheapest nominal first.
                List<tblM_Product_PaketData> nominalList = db.tblM_Product_PaketData
                    .Where(p => p.OperatorID == check.OperatorID)
                    .Where(p => p.isActive == 1)
                    .OrderBy(p => p.Nominal)
                    .ToList();

                // Attaching the list to the operator entity makes it part of the serialized
                // operator JSON.
                paketDataOperator.NominalList = nominalList;
                op.Message = "Success get operator list";
                // Data holds a JSON string, not the object.
                op.Data = JsonConvert.SerializeObject(paketDataOperator, Formatting.None);
                op.Status = "success";
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Sends one purchase to the provider; tid becomes the partner transaction id that the
        /// status checks later query with.
        /// </summary>
        public OutputModel payPaketData(string phone, string pcode, string tid)
        {
            try
            {
                // The country calling code is fixed at 62 and the phone number is passed
                // unchanged.
                KudoResponseModel response =
                    PPOB.Kudo.paymentAirtime(
                        new PaymentAirtimeRequestModel
                        {
                            country_calling_code = 62,
                            phone_number = phone,
                            product_code = pcode,
                            partner_transaction_id = tid
                        }
                    );

                // Code 9000 puts the provider message in Message and the serialized data in Data
                // with status "success".
                if (response.code == 9000)
                {
                    // isntall data to output
                    op.Message = response.message;
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = "success";
                }
                else if (response.code == 9301)
                {
                    // isntall data to output
                    op.Message = response.code.ToString();
                    // For 9301 the roles swap: Message holds the code as text and Status holds the
                    // provider's message, so callers see a status other than "success" or
                    // "failed".
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = response.message;
                }
                else
                {
                    // isntall data to output
                    op.Message = response.message;
                    // For other codes Data is the numeric code itself, not JSON.
                    op.Data = response.code;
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
        /// <summary>
        /// Queries the provider for one transaction by partner transaction id and maps the response
        /// the same way as payPaketData, without touching the database.
        /// </summary>
        public OutputModel checkPaketDataStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel response = PPOB.Kudo.checkStatusByTransactionID(tid);

                if (response.code == 9000)
                {
                    // isntall data to output
                    op.Message = response.message;
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = "success";
                }
                else if (response.code == 9301)
                {
                    // isntall data to output
                    op.Message = response.code.ToString();
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = response.message;
                }
                else
                {
                    // isntall data to output
                    op.Message = response.message;
                    op.Data = response.code;
                    // The serialized data replaces the code set just before, so a failure ends
                    // with JSON in Data and the code is not kept.
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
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
        /// <summary>
        /// Same query and mapping as checkPaketDataStatusByTransactionID but returns nothing,
        /// leaving the result only in op.
        /// </summary>
        public void checkPaketDataStatusByTransactionIDInternal(string tid)
        {
            try
            {
                KudoResponseModel response = PPOB.Kudo.checkStatusByTransactionID(tid);

                if (response.code == 9000)
                {
                    // isntall data to output
                    op.Message = response.message;
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = "success";
                }
                else if (response.code == 9301)
                {
                    // isntall data to output
                    op.Message = response.code.ToString();
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = response.message;
                }
                else
                {
                    // isntall data to output
                    op.Message = response.message;
                    op.Data = response.code;
                    op.Data = JsonConvert.SerializeObject(response.data, Formatting.None);
                    op.Status = "failed";
                }

            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
        }
        /// <summary>
        /// Reconciles every local package transaction with status "processed" against the provider
        /// and keeps its parent transaction's status in step. Code 9000 completes it, 9301 and 9302
        /// keep it processed with a fresh payload, and any other code fails it and asks for a
        /// refund.
        /// </summary>
        public OutputModel checkPaketDataStatusByPaketDataID()
        {
            try
            {
                // Counts only transactions moved to "completed"; kept or failed ones are not
                // counted.
                int completed = 0;

                // The whole set is loaded up front, so rows changed to "processed" while the loop
                // runs are not seen until the next call.
                var paketData = db.tblT_Transaction_PaketData
                    .Where(p => p.Status == "processed")
                    .ToList();

                // An exception on any row stops the loop and ends in the catch; rows saved before
                // it keep their new status.
                for (int i = 0; i < paketData.Count; i++)
                {
                    var tid = paketData[i].TransactionID;
                    // kudo
                    KudoResponseModel response = PPOB.Kudo.checkStatusByTransactionID(paketData[i].PartnerTransactionID);

                    if (response.code == 9000)
                    {
                        // data.ToString() throws if the provider sends no data, which ends the
                        // whole run in the catch.
                        StatusAirtimeResponseModel StatusAirtimeResponseModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(response.data.ToString());
                        // isntall data to output
                        paketData[i].Status = "completed";
                        paketData[i].StatusPayload = JsonConvert.SerializeObject(StatusAirtimeResponseModel, Formatting.None);

                        // A missing parent transaction makes the status copy below throw, ending
                        // the run.
                        var transaction = db.tblT_Transaction
                            .Where(p => p.TransactionID == tid)
                            .FirstOrDefault();
                        transaction.Status = paketData[i].Status;
                        // One save writes both the package row and its parent transaction.
                        db.SaveChanges();

                        completed = completed + 1;
                    }
                    else if (response.code == 9301)
                    {
                        // isntall data to output
                        StatusAirtimeResponseModel StatusAirtimeResponseModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(response.data.ToString());
                        // 9301 keeps the transaction processed and refreshes only the stored
                        // payload, so it is checked again on the next run.
                        paketData[i].Status = "processed";
                        paketData[i].StatusPayload = JsonConvert.SerializeObject(StatusAirtimeResponseModel, Formatting.None);

                        var transaction = db.tblT_Transaction
                            .Where(p => p.TransactionID == tid)
                            .FirstOrDefault();
                        transaction.Status = paketData[i].Status;

                        db.SaveChanges();


                    }
                    else if (response.code == 9302)
                    {
                        // isntall data to output
                        StatusAirtimeResponseModel StatusAirtimeResponseModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(response.data.ToString());
                        // 9302 is handled exactly like 9301.
                        paketData[i].Status = "processed";
                        paketData[i].StatusPayload = JsonConvert.SerializeObject(StatusAirtimeResponseModel, Formatting.None);

                        var transaction = db.tblT_Transaction
                            .Where(p => p.TransactionID == tid)
                            .FirstOrDefault();
                        transaction.Status = paketData[i].Status;

                        db.SaveChanges();


                    }
                    else
                    {
                        // isntall data to output
                        StatusAirtimeResponseModel StatusAirtimeResponseModel = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(Convert.ToString(response.data));
                        // Every code other than 9000, 9301 and 9302 is treated as a failure and
                        // leads to a refund. A failure without data stores a null payload.
                        paketData[i].Status = "failed";
                        paketData[i].StatusPayload = JsonConvert.SerializeObject(StatusAirtimeResponseModel, Formatting.None);

                        var transaction = db.tblT_Transaction
                            .Where(p => p.TransactionID == tid)
                            .FirstOrDefault();
                        transaction.Status = paketData[i].Status;
                        db.SaveChanges();

                        // The refund runs only after the failed status is saved. If the refund
                        // fails, both rows go back to "processed", so the next run retries it.
                        Balance balance = new Balance();
                        // A refund is retried on a later run only when refundBalance reports
                        // "error"; any other status leaves both rows "failed" and they are no
                        // longer loaded here.
                        if (balance.refundBalance(transaction.UserID, transaction.TransactionID).Status == "error")
                        {
                            paketData[i].Status = "processed";
                            transaction.Status = paketData[i].Status;
                            db.SaveChanges();
                        }
                    }
                }

                // The message carries only the completed count, for example "success : 3", even
                // when some rows failed or stayed processed.
                op.Message = "success : " + completed.ToString();
                op.Status = "success";
            }
            catch (Exception ex)
            {
                op.Message = ex.Message;
                op.Status = "error";
            }
            return op;
        }
        #endregion
    }
}
