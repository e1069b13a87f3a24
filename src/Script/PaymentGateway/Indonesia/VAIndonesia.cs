/*
 * Builds eCollection create, update and inquiry requests for Indonesian virtual accounts and
 * passes them to BNIeColl. Most create methods derive a 12-character customer_phone and append it
 * to KeyModel.BNI_VA_FORMAT to form the account number. They set an expiry relative to
 * DateTime.Now and a trx_id taken from the transaction id, the phone or a random number, then call
 * createInvoiceTest. Update and inquiry methods identify the account only by trx_id, so they reach
 * an account only when given the same trx_id its create call sent. Every method returns the
 * eCollResponse envelope with data still encrypted, or the null or "error" results BNIeColl
 * produces.
 */
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.CreateInvoice;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.InquiryInvoice;
using Talberex.Int.Model.PaymentGateway.Indonesia.BNI.UpdateInvoice;
using Talberex.Int.Script.PaymentGateway.Indonesia.BNI;
using Talberex.Sec;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;

namespace Talberex.Int.Script.PaymentGateway.Indonesia
{
    /// <summary>
    /// Holds no state; every member is static and builds a fresh BNIeColl per call.
    /// </summary>
    public class VAIndonesia
    {
        /// <summary>
        /// Creates an account with trx_amount "0" and a 12-month expiry, using the part of trxid
        /// before the first hyphen as trx_id.
        /// </summary>
        public static eCollResponse createBNIVAbyUserID(string name, string phone, string trxid)
        {
            // For trxid "A12-7" the parts are "A12" and "7". Without a hyphen the whole string is
            // the single part, and a null trxid throws before any request is built.
            String[] trxIdParts = trxid.Split('-');
            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "o";
            // Left-pads with zeros to 12 characters: an 8-character phone gets "0000", 9 gets
            // "000", and 12 is kept unchanged. For any length outside 8 to 13, no branch assigns
            // customer_phone.
            if (phone.Length == 8)
            {
                createRequest.customer_phone = "0000" + phone;
            }
            else if (phone.Length == 9)
            {
                createRequest.customer_phone = "000" + phone;
            }
            else if (phone.Length == 10)
            {
                createRequest.customer_phone = "00" + phone;
            }
            else if (phone.Length == 11)
            {
                createRequest.customer_phone = "0" + phone;
            }
            else if (phone.Length == 12)
            {
                createRequest.customer_phone = phone;
            }
            else if (phone.Length == 13)
            {
                // A 13-character number loses its first two characters and gains one "0":
                // "6281234567890" becomes "81234567890" and then "081234567890", again 12
                // characters.
                String modifiedPhone = phone.Remove(0, 2);

                createRequest.customer_phone = "0" + modifiedPhone;
            }

            // The account number is the configured prefix followed by the padded phone, so two
            // phones that pad to the same 12 characters produce the same account number.
            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + createRequest.customer_phone;
            createRequest.datetime_expired = DateTime.Now.AddMonths(12);
            createRequest.trx_id = trxIdParts[0];
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.trx_amount = "0";
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            // createInvoiceTest does not decrypt, so the caller receives the envelope with its
            // status and encrypted data.
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }

        /// <summary>
        /// Builds the same account as createBNIVAbyUserID but ignores trxid and uses the raw,
        /// unpadded phone as trx_id.
        /// </summary>
        public static eCollResponse createBNIVA(string name, string phone, string trxid)
        {
            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "o";
            if (phone.Length == 8)
            {
                createRequest.customer_phone = "0000" + phone;
            }
            else if (phone.Length == 9)
            {
                createRequest.customer_phone = "000" + phone;
            }
            else if (phone.Length == 10)
            {
                createRequest.customer_phone = "00" + phone;
            }
            else if (phone.Length == 11)
            {
                createRequest.customer_phone = "0" + phone;
            }
            else if (phone.Length == 12)
            {
                createRequest.customer_phone = phone;
            }
            else if (phone.Length == 13)
            {
                String modifiedPhone = phone.Remove(0, 2);

                createRequest.customer_phone = "0" + modifiedPhone;
            }

            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + createRequest.customer_phone;
            createRequest.datetime_expired = DateTime.Now.AddMonths(12);
            // This raw phone is what updateBNIVAName and updateBNIVAExpired send as trx_id, so
            // those updates match accounts created here.
            createRequest.trx_id = phone;
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.trx_amount = "0";
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }

        /// <summary>
        /// Creates an account not tied to a phone: customer_phone is 12 random digits, and trx_id
        /// is the part of trxid before the first hyphen.
        /// </summary>
        public static eCollResponse createBNIVACompany(string name, string trxid)
        {
            String[] trxIdParts = trxid.Split('-');
            Random generator = new Random();
            // Next(0, 1000000) yields 0 to 999999, and the "000000" format pads to six digits, so
            // 4217 becomes "004217".
            int phoneDigit = generator.Next(0, 1000000);
            String phoneRand = phoneDigit.ToString("000000");

            int phoneDigit2 = generator.Next(0, 1000000);
            String phoneRand2 = phoneDigit2.ToString("000000");

            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "o";
            // The two six-digit parts are joined, e.g. "004217" + "930001" gives "004217930001",
            // the 12 digits the account number needs.
            createRequest.customer_phone = phoneRand + phoneRand2;

            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + createRequest.customer_phone;
            createRequest.datetime_expired = DateTime.Now.AddMonths(12);
            createRequest.trx_id = trxIdParts[0];
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.trx_amount = "0";
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }

        /// <summary>
        /// Padding handles only 8 to 12 characters, with no 13-character branch; the account
        /// expires after 30 days and trx_id is a random four-digit string.
        /// </summary>
        public static eCollResponse createBNIVATest(string name, string phone)
        {
            Random generator = new Random();
            // Next(0, 10000) gives 0 to 9999, and the "0000" format pads it, so 7 becomes "0007".
            int idDigit = generator.Next(0, 10000);
            String idRand = idDigit.ToString("0000");
            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "o";
            if (phone.Length == 8)
            {
                createRequest.customer_phone = "0000" + phone;
            }
            else if (phone.Length == 9)
            {
                createRequest.customer_phone = "000" + phone;
            }
            else if (phone.Length == 10)
            {
                createRequest.customer_phone = "00" + phone;
            }
            else if (phone.Length == 11)
            {
                createRequest.customer_phone = "0" + phone;
            }
            else if (phone.Length == 12)
            {
                createRequest.customer_phone = phone;
            }

            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + createRequest.customer_phone;
            createRequest.datetime_expired = DateTime.Now.AddDays(30);
            createRequest.trx_id = idRand;
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.trx_amount = "0";
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }

        /// <summary>
        /// Closed billing for a fixed amount that expires after one day, using an account numbered
        /// from the seq_VirtualAccount sequence.
        /// </summary>
        public static eCollResponse createBNIVAClosePayment(string name, string phone, double amount)
        {
            // The context is used only to draw the next value of seq_VirtualAccount below.
            var db = new TalberexEntities(KeyModel.DB_CONNECTION_STRING);

            Random generator = new Random();
            // trx_id is a random "0000" to "9999" string, not derived from the account number or
            // the phone.
            int idDigit = generator.Next(0, 10000);
            String idRand = idDigit.ToString("0000");
            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "c";
            // The phone is sent as given, with no padding, and the account number here comes from
            // the sequence rather than the phone.
            createRequest.customer_phone = phone;
            // double.ToString uses the current culture, so the decimal separator depends on the
            // server locale.
            createRequest.trx_amount = amount.ToString();
            // The account is the next number of the seq_VirtualAccount sequence, zero-padded to 12 digits.
            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + db.Database.SqlQuery<long>("SELECT NEXT VALUE FOR seq_VirtualAccount").Single().ToString("000000000000");

            createRequest.datetime_expired = DateTime.Now.AddDays(1);
            createRequest.trx_id = idRand;
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }

        /// <summary>
        /// Updates the account whose trx_id equals trxid, setting its name, amount "0" and an
        /// expiry 60 days from now. Unlike the create methods, this does not split trxid at
        /// hyphens, so the caller must pass the value the create call stored.
        /// </summary>
        public static eCollResponse updateBNIVA(string name, string trxid)
        {
            eCollUpdateRequest eUpdateRequest = new eCollUpdateRequest();

            eUpdateRequest.datetime_expired = DateTime.Now.AddDays(60);
            eUpdateRequest.trx_id = trxid;
            eUpdateRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            eUpdateRequest.trx_amount = "0";
            eUpdateRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.updateInvoice(eUpdateRequest);

            return response;
        }

        /// <summary>
        /// Resets the name on the account whose trx_id is the raw phone, as createBNIVA creates it,
        /// and moves expiry one year ahead. It sets the same fields as updateBNIVAExpired.
        /// </summary>
        public static eCollResponse updateBNIVAName(string name, string phone)
        {
            eCollUpdateRequest eUpdateRequest = new eCollUpdateRequest();

            eUpdateRequest.datetime_expired = DateTime.Now.AddYears(1);
            eUpdateRequest.trx_id = phone;
            eUpdateRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            eUpdateRequest.trx_amount = "0";
            eUpdateRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.updateInvoice(eUpdateRequest);

            return response;
        }

        /// <summary>
        /// Extends the account whose trx_id is the raw phone to 12 months from now, resending the
        /// name and amount "0" in the same request.
        /// </summary>
        public static eCollResponse updateBNIVAExpired(string name, string phone)
        {
            eCollUpdateRequest eUpdateRequest = new eCollUpdateRequest();

            eUpdateRequest.datetime_expired = DateTime.Now.AddMonths(12);
            eUpdateRequest.trx_id = phone;
            eUpdateRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            eUpdateRequest.trx_amount = "0";
            eUpdateRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.updateInvoice(eUpdateRequest);

            return response;
        }

        /// <summary>
        /// Builds the same request that createBNIVAbyUserID builds for the same arguments, with
        /// only the expiry moving with the call time, and submits it as a new create call.
        /// </summary>
        public static eCollResponse recreateBNIVA(string name, string phone, string trxid)
        {
            String[] trxIdParts = trxid.Split('-');
            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "o";
            if (phone.Length == 8)
            {
                createRequest.customer_phone = "0000" + phone;
            }
            else if (phone.Length == 9)
            {
                createRequest.customer_phone = "000" + phone;
            }
            else if (phone.Length == 10)
            {
                createRequest.customer_phone = "00" + phone;
            }
            else if (phone.Length == 11)
            {
                createRequest.customer_phone = "0" + phone;
            }
            else if (phone.Length == 12)
            {
                createRequest.customer_phone = phone;
            }
            else if (phone.Length == 13)
            {
                String modifiedPhone = phone.Remove(0, 2);

                createRequest.customer_phone = "0" + modifiedPhone;
            }

            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + createRequest.customer_phone;
            createRequest.datetime_expired = DateTime.Now.AddMonths(12);
            createRequest.trx_id = trxIdParts[0];
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.trx_amount = "0";
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }

        /// <summary>
        /// Queries an account by trx_id with type "inquiryBilling"; BNIeColl.inquiryInvoice returns
        /// null on every failure and never decrypts data.
        /// </summary>
        public static eCollResponse inquiryBNIVA(string trxid)
        {
            eCollInquiryRequest inquiryRequest = new eCollInquiryRequest();

            inquiryRequest.trx_id = trxid;
            inquiryRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            inquiryRequest.type = "inquiryBilling";

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.inquiryInvoice(inquiryRequest);

            return response;
        }

        /// <summary>
        /// Sends the same request as inquiryBNIVA and returns its result the same way.
        /// </summary>
        public static eCollResponse inquiryBNIVATest(string trxid)
        {
            eCollInquiryRequest inquiryRequest = new eCollInquiryRequest();

            inquiryRequest.trx_id = trxid;
            inquiryRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            inquiryRequest.type = "inquiryBilling";

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.inquiryInvoice(inquiryRequest);

            return response;
        }

        /// <summary>
        /// Creates an account with billing_type "c", amount "0" and a random four-digit trx_id.
        /// datetime_expired is never set here, so it is sent with whatever value the request model
        /// holds by default.
        /// </summary>
        public static eCollResponse BNIVAFixedTest(string name, string phone)
        {
            Random generator = new Random();
            int idDigit = generator.Next(0, 10000);
            String idRand = idDigit.ToString("0000");
            eCollCreateRequest createRequest = new eCollCreateRequest();

            createRequest.billing_type = "c";

            // Prepends a single "0" whatever the phone length, so only an 11-character phone
            // yields the 12 characters the other methods produce.
            createRequest.customer_phone = "0" + phone;

            createRequest.virtual_account = KeyModel.BNI_VA_FORMAT + createRequest.customer_phone;
            createRequest.trx_id = idRand;
            createRequest.client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
            createRequest.trx_amount = "0";
            createRequest.customer_name = name;

            BNIeColl newBNI = new BNIeColl();
            eCollResponse response = newBNI.createInvoiceTest(createRequest);

            return response;
        }
    }
}
