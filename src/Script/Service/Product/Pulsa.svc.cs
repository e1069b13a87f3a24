/*
 * Synchronises a prepaid airtime catalogue from the PPOB.Kudo client into local operator, prefix
 * and product tables, serves product lists by phone prefix, and places and polls airtime
 * purchases. The catalogue loaders insert only rows not already stored, and getPrepaidListByPrefix
 * reads those rows back. ExternalProcess drives one stored transaction: it calls payPulsa, stores
 * the provider response, then calls checkPulsaStatusByTransactionID and leaves unfinished
 * purchases as 'processed'. checkPulsaStatusByPulsaID later polls every 'processed' row, and
 * completes it, keeps it or fails and refunds it. All methods share one database context and one
 * OutputModel instance per Pulsa object.
 */
using Talberex.Int.Model.PPOB.Kudo;
using Talberex.Int.Model.PPOB.Kudo.Response;
using Newtonsoft.Json;
using Talberex.Int.Model.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using Talberex.Int;
using Talberex.Int.Model;
using Talberex.Int.Script.PPOB;

namespace Talberex.Int.Script.Service.Product
{
    public class Pulsa : IPulsa
    {
        /// <summary>
        /// One database context per Pulsa instance. Every query and SaveChanges in the class goes
        /// through it, so rows loaded in one method stay tracked, and a later SaveChanges also
        /// persists changes made to them.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

        /// <summary>
        /// Shared result object: every public method writes into this same instance and never
        /// resets it. A call that sets only Message and Status therefore keeps the Data left by an
        /// earlier call, and the results that payPulsa and the status check return inside
        /// ExternalProcess are this very object.
        /// </summary>
        OutputModel op = new OutputModel();
        /// <summary>
        /// Used only by ExternalProcess to refund a failed purchase.
        /// </summary>
        Balance ba = new Balance();
        /// <summary>
        /// Empty body, so calling it or either of the two methods below has no effect.
        /// </summary>
        public void ProductListModel(tblM_Product_Pulsa r) { }
        public void operatorModel(tblM_Product_Pulsa_Operator r) { }
        public void statusAirtimeResponseModel(StatusAirtimeResponseModel r) { }

        #region prepaid
        /// <summary>
        /// Loads the catalogue for every group ID in the comma-separated KUDO_GROUP_ID_PULSA app
        /// setting and inserts the operators, prefixes and products not yet stored; existing rows
        /// are never updated. Each insert is saved immediately, so if a later step throws, the rows
        /// saved before it stay and only the exception message is returned. The message reports the
        /// inserted counts, e.g. 'Success get group : 1, prefix : 3, list : 12'.
        /// </summary>
        public OutputModel setInitialPulsaPrabayarListFromKUDO()
        {
            try
            {
                int resultgroup = 0;
                int resultprefix = 0;
                int resultproduct = 0;

                // A missing setting makes the indexer return null and ToString throw, which lands
                // in the catch. IDs are not trimmed, so the setting 'a, b' passes ' b' with its
                // leading space.
                string[] groupid = System.Configuration.ConfigurationManager.AppSettings["KUDO_GROUP_ID_PULSA"].ToString().Split(',');

                foreach (string id in groupid)
                {
                    KudoResponseModel r = PPOB.Kudo.productCatalogByGroupID(id);
                    // Only code 9000 is processed. A group with any other code is skipped silently
                    // and leaves the reported counts unchanged.
                    if (r.code == 9000)
                    {
                        // Looked up once per group. If no product is named 'pulsa' in any case,
                        // pid is null and new products get a null ProductID.
                        string pid = db.tblM_Product.Where(p => p.Product.ToLower() == "pulsa").Select(p => p.ProductID).FirstOrDefault();

                        ProductGroupsModel pro = JsonConvert.DeserializeObject<ProductGroupsModel>(r.data.ToString());
                        string gid = pro.product_group_id.ToString();
                        // Operators are keyed by the provider's group ID, so rerunning the load
                        // does not duplicate them.
                        if (db.tblM_Product_Pulsa_Operator.Where(p => p.GroupID == gid).FirstOrDefault() == null)
                        {
                            tblM_Product_Pulsa_Operator newOperator = new tblM_Product_Pulsa_Operator();
                            newOperator.ID = Guid.NewGuid().ToString();
                            newOperator.GroupID = gid;
                            newOperator.isActive = 1;
                            newOperator.DateCreated = DateTime.Now;
                            newOperator.Operator = pro.product_group;
                            newOperator.ImageURL = pro.product_image;
                            db.tblM_Product_Pulsa_Operator.Add(newOperator);
                            db.SaveChanges();

                            resultgroup = resultgroup + 1;
                        }
                        // The operator is fetched again by name rather than by group ID, so it
                        // also resolves when the operator row already existed. If no row has this
                        // name, pulsaOperator is null and the first prefix or product insert
                        // throws.
                        tblM_Product_Pulsa_Operator pulsaOperator = db.tblM_Product_Pulsa_Operator.Where(p => p.Operator == pro.product_group).FirstOrDefault();

                        if (pro.product_prefix != null)
                        {
                            for (int i = 0; i < pro.product_prefix.Count; i++)
                            {
                                string prefix = pro.product_prefix[i];
                                // The prefix check is global, not per operator, so a prefix
                                // already stored for another operator stays with that operator.
                                if (db.tblM_Product_Pulsa_Operator_Prefix.Where(p => p.Prefix == prefix).FirstOrDefault() == null)
                                {
                                    tblM_Product_Pulsa_Operator_Prefix prf = new tblM_Product_Pulsa_Operator_Prefix();
                                    prf.ID = Guid.NewGuid().ToString();
                                    prf.OperatorID = pulsaOperator.ID;
                                    prf.isActive = 1;
                                    prf.DateCreated = DateTime.Now;
                                    prf.Prefix = prefix;
                                    prf.ImageURL = pro.product_image;
                                    db.tblM_Product_Pulsa_Operator_Prefix.Add(prf);
                                    db.SaveChanges();

                                    resultprefix = resultprefix + 1;
                                }
                            }
                        }
                        // A null product_list throws here, and the whole load ends in the catch.
                        if (pro.product_list.Count > 0)
                        {
                            for (int i = 0; i < pro.product_list.Count; i++)
                            {

                                string code = pro.product_list[i].product_code;

                                // Products are keyed by product code, so an existing code is not
                                // refreshed even if the provider's price or status has changed.
                                if (db.tblM_Product_Pulsa.Where(p => p.Code == code).FirstOrDefault() == null)
                                {
                                    tblM_Product_Pulsa pl = new tblM_Product_Pulsa();
                                    pl.PulsaID = Guid.NewGuid().ToString();

                                    // Queried for each inserted product. If no type is named
                                    // 'prepaid', TypeID gets the default value.
                                    pl.TypeID = db.tblM_Product_Pulsa_Type.Where(p => p.Type.ToLower() == "prepaid").Select(p => p.ID).FirstOrDefault();

                                    pl.ProductID = pid;
                                    pl.CountryID = 103;
                                    pl.OperatorID = pulsaOperator.ID;
                                    pl.Name = pro.product_list[i].product_name;
                                    pl.Description = pro.product_list[i].product_description;
                                    pl.Nominal = pro.product_list[i].product_nominal;
                                    pl.Code = pro.product_list[i].product_code;
                                    // Price is the face nominal, while the customer price is
                                    // product_price. AdminFee is their difference, e.g. nominal
                                    // 10000 and product_price 11500 give AdminFee 1500, and the
                                    // partner fee copies it.
                                    pl.Price = pro.product_list[i].product_nominal;
                                    pl.PriceB2B = pro.product_list[i].product_b2b_price;
                                    pl.PricePartnerToCustomer = pro.product_list[i].product_price;
                                    pl.AdminFee = pro.product_list[i].product_price - pro.product_list[i].product_nominal;
                                    pl.AdminFeePartner = pl.AdminFee;
                                    // The match is exact and case-sensitive, so 'active' or any
                                    // other text stores the product as inactive.
                                    if (pro.product_list[i].product_status == "Active")
                                    {
                                        pl.isActive = 1;
                                    }
                                    else
                                    {
                                        pl.isActive = 0;
                                    }

                                    pl.DateCreated = DateTime.Now;
                                    db.tblM_Product_Pulsa.Add(pl);
                                    db.SaveChanges();
                                    resultproduct = resultproduct + 1;
                                }
                            }
                        }


                    }
                }
                // Reported as success even when no group returned code 9000 and all counts are
                // zero.
                op.Status = "success";
                op.Message = "Success get group : " + resultgroup + ", prefix : " + resultprefix + ", list : " + resultproduct;
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Same load as setInitialPulsaPrabayarListFromKUDO, but for the single group ID passed by
        /// the caller. A non-9000 response still yields success with zero counts.
        /// </summary>
        public OutputModel setInitialPulsaPrabayarListFromKUDOByGroupID(string id)
        {
            try
            {
                int resultgroup = 0;
                int resultprefix = 0;
                int resultproduct = 0;

                KudoResponseModel r = PPOB.Kudo.productCatalogByGroupID(id);
                if (r.code == 9000)
                {
                    string pid = db.tblM_Product.Where(p => p.Product.ToLower() == "pulsa").Select(p => p.ProductID).FirstOrDefault();

                    ProductGroupsModel pro = JsonConvert.DeserializeObject<ProductGroupsModel>(r.data.ToString());
                    string gid = pro.product_group_id.ToString();
                    if (db.tblM_Product_Pulsa_Operator.Where(p => p.GroupID == gid).FirstOrDefault() == null)
                    {
                        tblM_Product_Pulsa_Operator newOperator = new tblM_Product_Pulsa_Operator();
                        newOperator.ID = Guid.NewGuid().ToString();
                        newOperator.GroupID = gid;
                        newOperator.isActive = 1;
                        newOperator.DateCreated = DateTime.Now;
                        newOperator.Operator = pro.product_group;
                        newOperator.ImageURL = pro.product_image;
                        db.tblM_Product_Pulsa_Operator.Add(newOperator);
                        db.SaveChanges();

                        resultgroup = resultgroup + 1;
                    }
                    tblM_Product_Pulsa_Operator pulsaOperator = db.tblM_Product_Pulsa_Operator.Where(p => p.Operator == pro.product_group).FirstOrDefault();

                    if (pro.product_prefix != null)
                    {
                        for (int i = 0; i < pro.product_prefix.Count; i++)
                        {
                            string prefix = pro.product_prefix[i];
                            if (db.tblM_Product_Pulsa_Operator_Prefix.Where(p => p.Prefix == prefix).FirstOrDefault() == null)
                            {
                                tblM_Product_Pulsa_Operator_Prefix prf = new tblM_Product_Pulsa_Operator_Prefix();
                                prf.ID = Guid.NewGuid().ToString();
                                prf.OperatorID = pulsaOperator.ID;
                                prf.isActive = 1;
                                prf.DateCreated = DateTime.Now;
                                prf.Prefix = prefix;
                                prf.ImageURL = pro.product_image;
                                db.tblM_Product_Pulsa_Operator_Prefix.Add(prf);
                                db.SaveChanges();

                                resultprefix = resultprefix + 1;
                            }
                        }
                    }
                    if (pro.product_list.Count > 0)
                    {
                        for (int i = 0; i < pro.product_list.Count; i++)
                        {
                            string code = pro.product_list[i].product_code;
                            if (db.tblM_Product_Pulsa.Where(p => p.Code == code).FirstOrDefault() == null)
                            {
                                tblM_Product_Pulsa pl = new tblM_Product_Pulsa();

                                pl.PulsaID = Guid.NewGuid().ToString();

                                pl.TypeID = db.tblM_Product_Pulsa_Type.Where(p => p.Type.ToLower() == "prepaid").Select(p => p.ID).FirstOrDefault();

                                pl.ProductID = pid;
                                pl.CountryID = 103;
                                pl.OperatorID = pulsaOperator.ID;
                                pl.Name = pro.product_list[i].product_name;
                                pl.Description = pro.product_list[i].product_description;
                                pl.Nominal = pro.product_list[i].product_nominal;
                                pl.Code = pro.product_list[i].product_code;
                                pl.Price = pro.product_list[i].product_nominal;
                                pl.PriceB2B = pro.product_list[i].product_b2b_price;
                                pl.PricePartnerToCustomer = pro.product_list[i].product_price;
                                pl.AdminFee = pro.product_list[i].product_price - pro.product_list[i].product_nominal;
                                pl.AdminFeePartner = pl.AdminFee;
                                if (pro.product_list[i].product_status == "Active")
                                {
                                    pl.isActive = 1;
                                }
                                else
                                {
                                    pl.isActive = 0;
                                }

                                pl.DateCreated = DateTime.Now;
                                db.tblM_Product_Pulsa.Add(pl);
                                db.SaveChanges();
                                resultproduct = resultproduct + 1;
                            }
                        }
                    }
                }

                op.Status = "success";
                op.Message = "Success get group : " + resultgroup + ", prefix : " + resultprefix + ", list : " + resultproduct;
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Builds the four-character prefix that keys the prefix table: a leading '0' is added when
        /// missing, then characters 1 to 3 are appended to '0'. For example, '8123456' becomes
        /// '08123456' and yields '0812', and '0812345' also yields '0812'. The caller guarantees at
        /// least four characters, which keeps ph[1] to ph[3] in range.
        /// </summary>
        private string formatPrefix(string ph)
        {
            string rph = "0";
            if (ph[0] != '0')
            {
                ph = rph + ph;
            }
            for (int i = 1; i < 4; i++)
            {
                rph = rph + ph[i];
            }
            return rph;
        }

        public OutputModel getPrepaidListByPrefix(string phone)
        {
            try
            {
                // Guards formatPrefix, which reads index 3. A null phone throws on Length and is
                // reported as an error through the catch.
                if (phone.Length < 4)
                {
                    op.Message = "Your phone number is too short";
                    op.Status = "failed";
                    return op;
                }
                phone = formatPrefix(phone);
                // Matched exactly against the stored four-character form produced by formatPrefix.
                tblM_Product_Pulsa_Operator_Prefix check = db.tblM_Product_Pulsa_Operator_Prefix.Where(p => p.Prefix == phone).FirstOrDefault();
                if (check == null)
                {
                    op.Message = "Operator tidak ditemukan";
                    op.Status = "failed";
                    return op;
                }

                // If the prefix points to an operator row that does not exist, pulsaOperator is
                // null and the assignment below throws into the catch.
                tblM_Product_Pulsa_Operator pulsaOperator = db.tblM_Product_Pulsa_Operator.Where(p => p.ID == check.OperatorID).FirstOrDefault();

                // Only the operator's active products, cheapest nominal first. The list is
                // attached to the operator, so the serialized Data carries the operator and its
                // nominals together.
                List<tblM_Product_Pulsa> l = db.tblM_Product_Pulsa.Where(p => p.OperatorID == check.OperatorID && p.isActive == 1).OrderBy(p => p.Nominal).ToList();
                pulsaOperator.NominalList = l;
                op.Message = "Success get operator list";
                op.Data = JsonConvert.SerializeObject(pulsaOperator);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Submits one airtime purchase through PPOB.Kudo.paymentAirtime, with tid as the partner
        /// transaction ID. Code 9000 gives Status 'success' with the serialized data. Code 9301
        /// puts the provider message in Status and the code in Message. Any other code gives
        /// 'failed' with the numeric code as Data. ExternalProcess branches on these Status values.
        /// </summary>
        public OutputModel payPulsa(string phone, string pcode, string tid)
        {
            try
            {
                PaymentAirtimeRequestModel r = new PaymentAirtimeRequestModel();
                r.country_calling_code = 62;
                r.phone_number = phone;
                r.product_code = pcode;
                r.partner_transaction_id = tid;
                KudoResponseModel rs = PPOB.Kudo.paymentAirtime(r);
                if (rs.code == 9000)
                {
                    op.Message = rs.message;
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = "success";
                }
                else if (rs.code == 9301)
                {
                    op.Message = rs.code.ToString();
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = rs.message;
                }
                else
                {
                    op.Message = rs.message;
                    // Data here is the numeric code itself, not serialized JSON as in the other
                    // branches.
                    op.Data = rs.code;
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Queries the provider for one partner transaction ID and maps the response as payPulsa
        /// does, except that failed responses also carry the serialized data.
        /// </summary>
        public OutputModel checkPulsaStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel rs = PPOB.Kudo.checkStatusByTransactionID(tid);
                if (rs.code == 9000)
                {
                    op.Message = rs.message;
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = "success";
                }
                else if (rs.code == 9301)
                {
                    op.Message = rs.code.ToString();
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = rs.message;
                }
                else
                {
                    op.Message = rs.message;
                    // Overwritten on the next line, so Data ends as the serialized response data.
                    op.Data = rs.code;
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Same query and mapping as checkPulsaStatusByTransactionID, but it returns nothing, so
        /// its result is visible only through the shared op field.
        /// </summary>
        public void checkPulsaStatusByTransactionIDInternal(string tid)
        {
            try
            {
                KudoResponseModel rs = PPOB.Kudo.checkStatusByTransactionID(tid);
                if (rs.code == 9000)
                {
                    op.Message = rs.message;
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = "success";
                }
                else if (rs.code == 9301)
                {
                    op.Message = rs.code.ToString();
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = rs.message;
                }
                else
                {
                    op.Message = rs.message;
                    op.Data = rs.code;
                    op.Data = JsonConvert.SerializeObject(rs.data);
                    op.Status = "failed";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
        }
        /// <summary>
        /// Polls every transaction row with status 'processed', not a single ID, and mirrors each
        /// result onto the matching tblT_Transaction row. Code 9000 marks the row 'completed' and
        /// is the only outcome counted in the message. Codes 9301 and 9302 keep it 'processed' for
        /// the next run, and any other code marks it 'failed' and refunds. Each row is saved on its
        /// own, so if one throws, e.g. because no parent transaction exists, earlier rows stay
        /// saved and the rest of the loop is skipped.
        /// </summary>
        public OutputModel checkPulsaStatusByPulsaID()
        {
            try
            {
                int result = 0;
                List<tblT_Transaction_Pulsa> l = db.tblT_Transaction_Pulsa.Where(p => p.Status == "processed").ToList();
                for (int i = 0; i < l.Count; i++)
                {
                    string traid = l[i].TransactionID;
                    // The provider is queried with the partner transaction ID stored by
                    // ExternalProcess, not with the local transaction ID.
                    KudoResponseModel rs = PPOB.Kudo.checkStatusByTransactionID(l[i].PartnerTransactionID);

                    if (rs.code == 9000)
                    {
                        // Deserialized and then re-serialized, so the stored payload holds only
                        // the fields of StatusAirtimeResponseModel.
                        StatusAirtimeResponseModel r = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(rs.data.ToString());
                        l[i].Status = "completed";
                        l[i].StatusPayload = JsonConvert.SerializeObject(r);

                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = l[i].Status;

                        db.SaveChanges();
                        result++;
                    }
                    else if (rs.code == 9301)
                    {
                        StatusAirtimeResponseModel r = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(rs.data.ToString());
                        l[i].Status = "processed";
                        l[i].StatusPayload = JsonConvert.SerializeObject(r);

                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = l[i].Status;

                        db.SaveChanges();
                    }
                    else if (rs.code == 9302)
                    {
                        StatusAirtimeResponseModel r = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(rs.data.ToString());
                        l[i].Status = "processed";
                        l[i].StatusPayload = JsonConvert.SerializeObject(r);

                        db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault().Status = l[i].Status;

                        db.SaveChanges();
                    }
                    else
                    {
                        // Convert.ToString returns an empty string for null data instead of
                        // throwing as rs.data.ToString() does in the branches above.
                        StatusAirtimeResponseModel r = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(Convert.ToString(rs.data));
                        l[i].Status = "failed";
                        l[i].StatusPayload = JsonConvert.SerializeObject(r);
                        tblT_Transaction t = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        t.Status = l[i].Status;

                        // The failed status is saved before the refund is attempted.
                        db.SaveChanges();
                        Balance b = new Balance();
                        // If the refund reports an error, both rows go back to 'processed', so the
                        // next poll picks the transaction up again.
                        if (b.refundBalance(t.UserID, t.TransactionID).Status == "error")
                        {
                            l[i].Status = "processed";
                            t.Status = l[i].Status;
                            db.SaveChanges();
                        }
                    }
                }
                op.Message = "success : " + result;
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
        /// <summary>
        /// Runs the purchase for one stored transaction, found by PulsaID and status 'on process'.
        /// If none matches, nothing is done and op is returned as it stands. payPulsa and
        /// checkPulsaStatusByTransactionID both return the shared op, so r and statusCheck are the
        /// same object as op, and the assignments made here overwrite them.
        /// </summary>
        public OutputModel ExternalProcess(string id)
        {
            try
            {

                tblT_Transaction_Pulsa p = db.tblT_Transaction_Pulsa.Where(a => a.PulsaID == id && a.Status == "on process").FirstOrDefault();
                if (p != null)
                {
                    tblT_Transaction t = db.tblT_Transaction.Where(a => a.TransactionID == p.TransactionID).FirstOrDefault();
                    // The partner transaction ID sent to the provider is the PulsaID with hyphens
                    // removed, e.g. '1a2b-3c4d' becomes '1a2b3c4d'.
                    OutputModel r = payPulsa(p.Phone, p.Code, p.PulsaID.Replace("-", ""));

                    // 'processing' can arrive only through payPulsa's code 9301 branch, where
                    // Status is the provider's message text.
                    if (r.Status == "success" || r.Status == "processing")
                    {
                        // The payment data is read as PaymentBillingResponseModel. Its
                        // transaction_id becomes the PartnerTransactionID that later status polls
                        // send to the provider.
                        PaymentBillingResponseModel payment = JsonConvert.DeserializeObject<PaymentBillingResponseModel>(r.Data.ToString());
                        p.PaymentPayload = JsonConvert.SerializeObject(payment);
                        p.PartnerTransactionID = payment.transaction_id;
                        p.DateModified = DateTime.Now;

                        // A 'processing' payment is stored as 'processed', the status that
                        // checkPulsaStatusByPulsaID polls.
                        if (r.Status == "processing")
                        {
                            p.Status = "processed";
                        }
                        else
                        {
                            p.Status = r.Status;
                        }
                        t.Status = p.Status;
                        db.SaveChanges();

                        // Immediate status check. On success the row keeps the status set above,
                        // and only the status payload is added.
                        OutputModel statusCheck = checkPulsaStatusByTransactionID(p.PartnerTransactionID);
                        if (statusCheck.Status == "success")
                        {
                            StatusAirtimeResponseModel status = JsonConvert.DeserializeObject<StatusAirtimeResponseModel>(statusCheck.Data.ToString());
                            p.StatusPayload = JsonConvert.SerializeObject(status);
                            db.SaveChanges();
                            op.Status = "success";
                            op.Message = "Success pulsa transaction.";
                        }
                        else
                        {
                            // Any result other than success leaves the transaction 'processed', so
                            // the periodic poll finishes it.
                            p.Status = "processed";
                            t.Status = p.Status;
                            db.SaveChanges();
                            op.Status = "processed";
                            op.Message = "Success processing your pulsa transaction.";
                        }
                    }
                    else if (r.Status == "failed")
                    {
                        // The refund result is not inspected. Both rows are marked 'failed' and
                        // carry the provider message either way.
                        ba.refundBalance(p.UserID, p.TransactionID);
                        p.Status = r.Status;
                        t.Status = p.Status;
                        p.StatusMessage = r.Message;
                        t.StatusMessage = p.StatusMessage;
                        db.SaveChanges();
                        op.Status = "failed";
                        op.Message = r.Message;
                    }
                    else
                    {
                        // Reached for any other payPulsa status, such as 'error' from its catch or
                        // a 9301 message other than 'processing'. No row is changed.
                        op.Status = "created";
                        op.Message = "Success created your pulsa transaction.";
                    }
                }
            }
            catch (Exception e)
            {
                op.Status = "error";
                // The full exception text, including the stack trace, is returned here, not just
                // the message.
                op.Message = e.ToString();
            }
            return op;
        }
        #endregion
    }
}
