/*
 * Copies electricity products from the Kudo catalog into the local tblM_Product_Electricity table,
 * and wraps Kudo inquiry, payment and status calls for electricity products. Each public method
 * calls the static Kudo class and branches on the reply's code, where 9000 takes the success path.
 * It then writes Message, Status and often Data onto the op field, which the returning methods
 * hand back. The op instance and the db context belong to the object and are reused by every call,
 * so fields and tracked entities from one call carry into the next. The batch status method finds
 * processed electricity transactions, asks Kudo about each one, copies the outcome onto the
 * matching tblT_Transaction row and refunds through Balance when the outcome is a failure.
 */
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

namespace Talberex.Int.Script.Service.Product
{
    /// <summary>
    /// Implements IListrik. Every returning method catches all exceptions and reports them through
    /// op with Status "error", so callers see failures only through the returned OutputModel and
    /// never as thrown exceptions.
    /// </summary>
    public class Listrik : IListrik
    {
        /// <summary>
        /// Created once per Listrik instance from KeyModel.DB_CONNECTION_STRING and shared by all
        /// methods. Entities loaded in one method stay tracked, so a later SaveChanges in any
        /// method also stores changes made to them earlier.
        /// </summary>
        private TalberexEntities db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);
        /// <summary>
        /// A single OutputModel reused by every method. A call overwrites only the fields it
        /// assigns. Error paths set just Message and Status, so Data keeps whatever an earlier call
        /// on this instance left there.
        /// </summary>
        private OutputModel op = new OutputModel();
        public void KudoResponseModel(KudoResponseModel r)
        {

        }

        public void ProductPLNModel(tblM_Product_PLN r)
        {

        }

        public void ProductListModel(tblM_Product_Electricity r)
        {

        }

        public void ElectricityTypeListModel(tblM_Product_Electricity_Type r)
        {

        }

        /// <summary>
        /// Returns nothing and records its outcome only in op. It reports neither success nor a
        /// count, and a non-9000 reply leaves op untouched.
        /// </summary>
        public void setInitialPLNPrepaidListFromKUDOOld()
        {
            try
            {
                // Asks Kudo for the product group "496", which is a fixed literal here. The
                // returning version reads the group ID from configuration instead.
                KudoResponseModel res = Kudo.productCatalogByGroupID("496");
                if (res.code == 9000)
                {
                    // If no type row matches "prepaid" in any letter case, FirstOrDefault yields
                    // the default value of the ID type, and every inserted row gets that value as
                    // TypeID.
                    var electricityTypeIDprepaid = db.tblM_Product_Electricity_Type.Where(p=>p.Type.ToLower() == "prepaid").Select(p=>p.ID).FirstOrDefault();
                    // The reply's data is turned back into text and parsed as a
                    // ProductGroupsModel. A null data or a null product_list makes the following
                    // lines throw, and the catch then records the error.
                    ProductGroupsModel electricityList = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductGroupsModel>(res.data.ToString());
                    if (electricityList.product_list.Count > 0)
                    {
                        for (int i = 0; i < electricityList.product_list.Count(); i++)
                        {
                            string code = electricityList.product_list[i].product_code;
                            // Rows are matched on Code alone, so a catalog entry whose code
                            // already exists is skipped without its name, prices or status being
                            // updated. The import therefore only ever adds rows.
                            tblM_Product_Electricity electricity = db.tblM_Product_Electricity.Where(p => p.Code == code).FirstOrDefault();
                            if (electricity == null)
                            {
                                tblM_Product_Electricity electricityInsert = new tblM_Product_Electricity();
                                electricityInsert.ElectricityID = Guid.NewGuid().ToString();
                                // CountryID is fixed at 103 for every imported row. ProductID is
                                // not set in this version.
                                electricityInsert.CountryID = 103;
                                electricityInsert.TypeID = electricityTypeIDprepaid;
                                electricityInsert.Name = electricityList.product_list[i].product_name;
                                electricityInsert.Description = electricityList.product_list[i].product_description;
                                electricityInsert.Nominal = electricityList.product_list[i].product_nominal;
                                electricityInsert.Code = electricityList.product_list[i].product_code;
                                electricityInsert.Price = electricityList.product_list[i].product_nominal;
                                electricityInsert.PriceB2B = electricityList.product_list[i].product_b2b_price;
                                electricityInsert.PricePartnerToCustomer = electricityList.product_list[i].product_price;
                                // The admin fee is the customer price minus the nominal. For
                                // example, price 20500 and nominal 20000 give AdminFee 500, which
                                // is copied unchanged into AdminFeePartner.
                                electricityInsert.AdminFee = electricityList.product_list[i].product_price - electricityList.product_list[i].product_nominal;
                                electricityInsert.AdminFeePartner = electricityInsert.AdminFee;
                                // The comparison is exact and case-sensitive, so any status other
                                // than "Active", including "active", stores isActive as 0.
                                if (electricityList.product_list[i].product_status == "Active")
                                {
                                    electricityInsert.isActive = 1;
                                }
                                else
                                {
                                    electricityInsert.isActive = 0;
                                }
                                electricityInsert.DateCreated = DateTime.Now;

                                db.tblM_Product_Electricity.Add(electricityInsert);
                                // Each new row is saved at once. A later exception ends the loop,
                                // but the rows saved before it stay in the table.
                                db.SaveChanges();
                            }

                        }
                    }
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
        }

        /// <summary>
        /// This is the returning form of the import. It also fills ProductID and reports how many
        /// rows it added.
        /// </summary>
        public OutputModel setInitialPLNPrepaidListFromKUDO()
        {
            int added = 0;
            try
            {
                // The group ID comes from the KUDO_GROUP_ID_ELECTRICITY_PREPAID app setting. If
                // the key is missing, the indexer returns null and ToString throws, which the
                // catch turns into Status "error".
                KudoResponseModel res = Kudo.productCatalogByGroupID(ConfigurationManager.AppSettings["KUDO_GROUP_ID_ELECTRICITY_PREPAID"].ToString());
                if (res.code == 9000)
                {
                    var electricityTypeIDprepaid = db.tblM_Product_Electricity_Type.Where(p => p.Type.ToLower() == "prepaid").Select(p => p.ID).FirstOrDefault();
                    // The ProductID is looked up by a case-insensitive match on "electricity". If
                    // no row matches, the default value of the ID type is stored on each inserted
                    // row.
                    var electricityProductID = db.tblM_Product.Where(p => p.Product.ToLower() == "electricity").Select(p => p.ProductID).FirstOrDefault();

                    ProductGroupsModel electricityList = Newtonsoft.Json.JsonConvert.DeserializeObject<ProductGroupsModel>(res.data.ToString());
                    // An empty product_list skips the loop but still reaches the success branch,
                    // which reports 0 rows added.
                    if (electricityList.product_list.Count > 0)
                    {

                        for (int i = 0; i < electricityList.product_list.Count(); i++)
                        {
                            string code = electricityList.product_list[i].product_code;
                            tblM_Product_Electricity electricity = db.tblM_Product_Electricity.Where(p => p.Code == code).FirstOrDefault();
                            if (electricity == null)
                            {
                                tblM_Product_Electricity electricityInsert = new tblM_Product_Electricity();
                                electricityInsert.ElectricityID = Guid.NewGuid().ToString();

                                electricityInsert.ProductID = electricityProductID;
                                electricityInsert.CountryID = 103;
                                electricityInsert.TypeID = electricityTypeIDprepaid;
                                electricityInsert.Name = electricityList.product_list[i].product_name;
                                electricityInsert.Description = electricityList.product_list[i].product_description;
                                electricityInsert.Nominal = electricityList.product_list[i].product_nominal;
                                electricityInsert.Code = electricityList.product_list[i].product_code;
                                electricityInsert.Price = electricityList.product_list[i].product_nominal;
                                electricityInsert.PriceB2B = electricityList.product_list[i].product_b2b_price;
                                electricityInsert.PricePartnerToCustomer = electricityList.product_list[i].product_price;
                                electricityInsert.AdminFee = electricityList.product_list[i].product_price - electricityList.product_list[i].product_nominal;
                                electricityInsert.AdminFeePartner = electricityInsert.AdminFee;
                                if (electricityList.product_list[i].product_status == "Active")
                                {
                                    electricityInsert.isActive = 1;
                                }
                                else
                                {
                                    electricityInsert.isActive = 0;
                                }
                                electricityInsert.DateCreated = DateTime.Now;

                                db.tblM_Product_Electricity.Add(electricityInsert);
                                // Saving once per insert means rows inserted before an exception
                                // stay stored, and the count then reflects only those rows.
                                db.SaveChanges();
                                // Only rows that were actually inserted are counted. Codes that
                                // are already present do not raise the count.
                                added++;
                            }

                        }
                    }
                    op.Status = "success";
                    // The count is appended to the message. For example, five new codes out of
                    // twelve in the catalog give "Success get initial value : 5".
                    op.Message = "Success get initial value : " + added.ToString();
                }
                else
                {
                    // Any reply code other than 9000 ends here without touching the database and
                    // leaves Data unchanged.
                    op.Status = "failed";
                    op.Message = "Failed get initial value";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getPrepaidList()
        {
            try
            {
                var electricityTypeIDprepaid = db.tblM_Product_Electricity_Type.Where(p => p.Type.ToLower() == "prepaid").Select(p => p.ID).FirstOrDefault();
                // Returns only active prepaid rows, with the oldest DateCreated first. A missing
                // prepaid type resolves to the default ID, so the query matches only rows that
                // carry that default TypeID.
                var electricity = db.tblM_Product_Electricity.Where(p => p.isActive == 1 && p.TypeID == electricityTypeIDprepaid).OrderBy(p=>p.DateCreated).ToList();

                op.Message = "Success get prepaid list";
                // Data holds a JSON string, not the entity list itself, so callers must parse it
                // again.
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(electricity);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getProductType()
        {
            try
            {
                // Loads every electricity type with no filter or order.
                var electricity = db.tblM_Product_Electricity_Type.ToList();

                op.Message = "Success get electricity type list";
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(electricity);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getCatalog()
        {
            try
            {
                // The whole Kudo reply, including its code and message, is serialized into Data.
                // Status is "success" whenever the call does not throw, whatever code Kudo
                // returned.
                KudoResponseModel val = Kudo.productCatalog();

                op.Message = "Success get catalog ";
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public void ProductGroupsModel(ProductGroupsModel r)
        {

        }

        public OutputModel getCatalogByGroupID(string gid)
        {
            try
            {
                // Unlike getCatalog, only the reply's data is serialized, and Message is taken
                // from Kudo. Status is "success" even when Kudo returns a non-9000 code.
                KudoResponseModel val = Kudo.productCatalogByGroupID(gid);

                op.Message = val.message;
                op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public OutputModel getPLNPrepaidList()
        {
            try
            {
                // Uses the same fixed group "496" as the older import method.
                KudoResponseModel res = Kudo.productCatalogByGroupID("496");

                // When the code is not 9000, no field is set, and op is returned exactly as
                // earlier calls on this instance left it.
                if (res.code == 9000)
                {
                    op.Message = res.message;
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(res.data);
                    op.Status = "success";
                }
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }

        public void InquiryModel(InquiryModel r)
        {

        }

        /// <summary>
        /// Builds an inquiry for the fixed product code "PLNPOSTPAID" with country_calling_code 62.
        /// The customer ID is passed through without checks.
        /// </summary>
        public OutputModel inquiryPLNPostpaid(string cid)
        {
            try
            {
                InquiryRequestModel rmodel = new InquiryRequestModel();
                rmodel.country_calling_code = 62;
                rmodel.customer_id = cid;
                rmodel.product_code = "PLNPOSTPAID";

                KudoResponseModel val = Kudo.inquiry(rmodel);

                if (val.code == 9000)
                {
                    // A 9000 reply is parsed a second time as an InquiryModel, only so that its
                    // own status string can be inspected.
                    InquiryModel res = Newtonsoft.Json.JsonConvert.DeserializeObject<InquiryModel>(val.data.ToString());

                    // An inner status of "14" turns the outer 9000 reply into Status "failed", and
                    // Message comes from the inner model rather than from Kudo's top-level
                    // message.
                    if (res.status == "14")
                    {
                        op.Message = res.message;
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = val.message;
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = val.message;
                    // On a non-9000 code, Data holds the raw reply data object instead of a JSON
                    // string, so callers receive different types in Data depending on the branch.
                    op.Data = val.data;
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

        public void StatusPLNPostpaidResponseModel(StatusPLNPostpaidResponseModel r)
        {

        }

        public void StatusPLNPrepaidResponseModel(StatusPLNPrepaidResponseModel r)
        {

        }

        public void PaymentBillingResponseModel(PaymentBillingResponseModel r)
        {

        }

        /// <summary>
        /// Sends a bill payment for "PLNPOSTPAID". The tid is passed to Kudo as
        /// partner_transaction_id, which the status checks later look up.
        /// </summary>
        public OutputModel payPLNPostpaid(string cid, string tid)
        {
            try
            {
                PaymentBillpayRequestModel req = new PaymentBillpayRequestModel();
                req.country_calling_code = 62;
                req.customer_id = cid;
                req.product_code = "PLNPOSTPAID";
                req.partner_transaction_id = tid;

                KudoResponseModel val = Kudo.paymentBillpay(req);

                if (val.code == 9000)
                {
                    op.Message = val.message;
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = "success";
                }
                else if (val.code == 9301)
                {
                    // In the 9301 branch the fields are swapped compared with the other branches.
                    // Message holds the numeric code as text and Status holds Kudo's message, so
                    // callers cannot rely on the "success" or "failed" values here.
                    op.Message = val.code.ToString();
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = val.message;
                }
                else
                {
                    op.Message = val.message;
                    // Data holds the numeric reply code itself and not serialized reply data.
                    op.Data = val.code;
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
        /// Looks up the transaction by the partner transaction ID alone, with the same three-way
        /// mapping of the reply code as the payment methods. Its body is identical to the prepaid
        /// status check.
        /// </summary>
        public OutputModel checkPLNPostpaidStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel val = Kudo.checkStatusByTransactionID(tid);

                if (val.code == 9000)
                {
                    op.Message = val.message;
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = "success";
                }
                else if (val.code == 9301)
                {
                    op.Message = val.code.ToString();
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = val.message;
                }
                else
                {
                    op.Message = val.message;
                    op.Data = val.code;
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
        /// Works like the postpaid inquiry, except that the caller supplies the product code.
        /// </summary>
        public OutputModel inquiryPLNPrepaid(string cid, string pcode)
        {
            try
            {
                InquiryRequestModel rmodel = new InquiryRequestModel();
                rmodel.country_calling_code = 62;
                rmodel.customer_id = cid;
                rmodel.product_code = pcode;

                KudoResponseModel val = Kudo.inquiry(rmodel);

                if (val.code == 9000)
                {
                    InquiryModel res = Newtonsoft.Json.JsonConvert.DeserializeObject<InquiryModel>(val.data.ToString());

                    if (res.status == "14")
                    {
                        op.Message = res.message;
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                        op.Status = "failed";
                    }
                    else
                    {
                        op.Message = val.message;
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = val.message;
                    op.Data = val.data;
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
        /// Differs from inquiryPLNPrepaid only on success. Instead of returning Kudo's data, it
        /// loads the local product row with the same code, attaches the parsed inquiry to it and
        /// returns that row as JSON.
        /// </summary>
        public OutputModel inquiryPLNPrepaidNew(string cid, string pcode)
        {
            try
            {
                InquiryRequestModel rmodel = new InquiryRequestModel();
                rmodel.country_calling_code = 62;
                rmodel.customer_id = cid;
                rmodel.product_code = pcode;

                KudoResponseModel val = Kudo.inquiry(rmodel);
                

                if (val.code == 9000)
                {
                    InquiryModel res = Newtonsoft.Json.JsonConvert.DeserializeObject<InquiryModel>(val.data.ToString());

                    if (res.status == "14")
                    {
                        op.Message = res.message;
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                        op.Status = "failed";
                    }
                    else
                    {
                        // The row is matched on Code equal to pcode. If no local row has that
                        // code, electricity is null, the next line throws, and the catch reports
                        // Status "error" even though Kudo's inquiry succeeded.
                        var electricity = db.tblM_Product_Electricity.Where(p => p.Code == pcode).FirstOrDefault();

                        // Inquiry is set on a tracked entity. Any later SaveChanges on this
                        // context will also save the row, along with any change this property
                        // makes to it.
                        electricity.Inquiry = res;
                        op.Message = val.message;
                        op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(electricity);
                        op.Status = "success";
                    }
                }
                else
                {
                    op.Message = val.message;
                    op.Data = val.data;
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
        /// Works like payPLNPostpaid, with the product code supplied by the caller, and uses the
        /// same swapped fields in the 9301 branch.
        /// </summary>
        public OutputModel payPLNPrepaid(string cid, string pcode, string tid)
        {
            try
            {
                PaymentBillpayRequestModel req = new PaymentBillpayRequestModel();
                req.country_calling_code = 62;
                req.customer_id = cid;
                req.product_code = pcode;
                req.partner_transaction_id = tid;

                KudoResponseModel val = Kudo.paymentBillpay(req);

                if (val.code == 9000)
                {
                    op.Message = val.message;
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = "success";
                }
                else if (val.code == 9301)
                {
                    op.Message = val.code.ToString();
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = val.message;
                }
                else
                {
                    op.Message = val.message;
                    op.Data = val.code;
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

        public OutputModel checkPLNPrepaidStatusByTransactionID(string tid)
        {
            try
            {
                KudoResponseModel val = Kudo.checkStatusByTransactionID(tid);

                if (val.code == 9000)
                {
                    op.Message = val.message;
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = "success";
                }
                else if (val.code == 9301)
                {
                    op.Message = val.code.ToString();
                    op.Data = Newtonsoft.Json.JsonConvert.SerializeObject(val.data);
                    op.Status = val.message;
                }
                else
                {
                    op.Message = val.message;
                    op.Data = val.code;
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
        /// Polls Kudo for every electricity transaction whose Status is "processed" and settles
        /// each one. A reply of 9000 completes it, 9301 leaves it processed with a fresh payload,
        /// and any other code fails it and triggers a refund. It returns the number of transactions
        /// completed.
        /// </summary>
        public OutputModel checkPLNPrepaidStatusByElectricityID()
        {
            try
            {
                int completed = 0;
                // The list is read once at the start. Transactions set to "processed" during the
                // loop, including ones put back after a failed refund, are not checked again until
                // the next call.
                List<tblT_Transaction_Electricity> dtrans = db.tblT_Transaction_Electricity.Where(p => p.Status == "processed").ToList();
                for(int i = 0; i < dtrans.Count; i++)
                {
                    string traid = dtrans[i].TransactionID;
                    // Kudo is queried with PartnerTransactionID. The local TransactionID in traid
                    // is used only to find the parent tblT_Transaction row.
                    KudoResponseModel val = Kudo.checkStatusByTransactionID(dtrans[i].PartnerTransactionID);

                    if (val.code == 9000)
                    {
                        StatusPLNPrepaidResponseModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(val.data.ToString());
                        dtrans[i].Status = "completed";
                        dtrans[i].StatusPayload = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                        // If no parent row exists, trans is null and the next line throws. The
                        // catch then ends the whole batch, but transactions saved in earlier
                        // iterations stay updated.
                        var trans = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        trans.Status = dtrans[i].Status;
                        db.SaveChanges();
                        // Only 9000 replies are counted. Processed and failed outcomes are not
                        // included in the returned number.
                        completed++;
                    }
                    else if (val.code == 9301)
                    {
                        // Status stays "processed", but the newest payload is still stored on the
                        // row and SaveChanges is called.
                        StatusPLNPrepaidResponseModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(val.data.ToString());

                        dtrans[i].Status = "processed";
                        dtrans[i].StatusPayload = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                        var trans = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        trans.Status = dtrans[i].Status;
                        db.SaveChanges();
                    }
                    else
                    {
                        // Convert.ToString is used here instead of data.ToString(), so a null data
                        // reaches the deserializer instead of throwing before it.
                        StatusPLNPrepaidResponseModel data = Newtonsoft.Json.JsonConvert.DeserializeObject<StatusPLNPrepaidResponseModel>(Convert.ToString(val.data));

                        // Any code other than 9000 or 9301 is treated as final failure, with or
                        // without data (then the payload is stored as null).
                        dtrans[i].Status = "failed";
                        dtrans[i].StatusPayload = Newtonsoft.Json.JsonConvert.SerializeObject(data);
                        var trans = db.tblT_Transaction.Where(p => p.TransactionID == traid).FirstOrDefault();
                        trans.Status = dtrans[i].Status;
                        db.SaveChanges();

                        // The refund runs after SaveChanges, so the failed status is already
                        // stored before the balance is returned. If the refund fails, both rows go
                        // back to "processed" so that the next run refunds it.
                        Talberex.Int.Script.Service.Balance bal = new Talberex.Int.Script.Service.Balance();
                        // The refund is keyed by the parent transaction's UserID and
                        // TransactionID. Only a Status of "error" counts as failure, so any other
                        // status leaves the transaction marked failed.
                        if (bal.refundBalance(trans.UserID, trans.TransactionID).Status == "error")
                        {
                            dtrans[i].Status = "processed";
                            trans.Status = dtrans[i].Status;
                            db.SaveChanges();
                        }
                    }
                }

                // The message gives only the completed count. For example, four processed rows
                // with two 9000 replies, one 9301 reply and one failure produce "success : 2".
                op.Message = "success : " + completed.ToString();
                op.Status = "success";
            }
            catch (Exception e)
            {
                op.Message = e.Message;
                op.Status = "error";
            }
            return op;
        }
    }
}
