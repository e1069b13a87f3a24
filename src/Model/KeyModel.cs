/*
 * Reads the program's appSettings into static fields that the database contexts and the clients of
 * the outside providers use for connection strings, base URLs and credentials. Every field is set
 * once, when the class is first used, so a config edit after that is not seen, and a missing entry
 * leaves its field null. The clients append their paths, each beginning with '/', to the URL
 * fields.
 */
using System.Configuration;

namespace Talberex.Int.Model
{
    /// <summary>
    /// Settings the code reads: each member is the appSettings entry of the same name.
    /// </summary>
    public static class KeyModel
    {
        /// <summary>
        /// Connection string of TalberexEntities, which Fraud, Email, PushNotification and Utils
        /// open to reach tblM_User and the other main tables.
        /// </summary>
        public static readonly string DB_CONNECTION_STRING = ConfigurationManager.AppSettings["DB_CONNECTION_STRING"];
        /// <summary>
        /// Connection string of FraudManagementEntities, where Fraud adds a tblT_Fraud row for each
        /// suspected case.
        /// </summary>
        public static readonly string DB_CONNECTION_STRING_FRAUD = ConfigurationManager.AppSettings["DB_CONNECTION_STRING_FRAUD"];
        /// <summary>
        /// Fraud passes this through Secure.EncryptDB and stores the result both as the case's
        /// CurrentPassword and as the locked user's new password.
        /// </summary>
        public static readonly string FRAUD_PASSWORD = ConfigurationManager.AppSettings["FRAUD_PASSWORD"];
        public static readonly string URL_BNI_ECOLLECTION = ConfigurationManager.AppSettings["URL_BNI_ECOLLECTION"];
        public static readonly string BNI_ECOLLECTION_CLIENT_ID = ConfigurationManager.AppSettings["BNI_ECOLLECTION_CLIENT_ID"];
        public static readonly string BNI_ECOLLECTION_KEY = ConfigurationManager.AppSettings["BNI_ECOLLECTION_KEY"];
        public static readonly string BNI_ECOLLECTION_PREFIX = ConfigurationManager.AppSettings["BNI_ECOLLECTION_PREFIX"];
        public static readonly string BNI_VA_FORMAT = ConfigurationManager.AppSettings["BNI_VA_FORMAT"];
        public static readonly string URL_BNI_API = ConfigurationManager.AppSettings["URL_BNI_API"];
        public static readonly string BNI_API_CLIENT_ID = ConfigurationManager.AppSettings["BNI_API_CLIENT_ID"];
        public static readonly string BNI_API_CLIENT_SECRET = ConfigurationManager.AppSettings["BNI_API_CLIENT_SECRET"];
        public static readonly string BNI_API_JWT_HEADER = ConfigurationManager.AppSettings["BNI_API_JWT_HEADER"];
        public static readonly string BNI_API_ACCOUNT = ConfigurationManager.AppSettings["BNI_API_ACCOUNT"];
        public static readonly string URL_BRI_API = ConfigurationManager.AppSettings["URL_BRI_API"];
        public static readonly string BRI_API_CLIENT_ID = ConfigurationManager.AppSettings["BRI_API_CLIENT_ID"];
        public static readonly string BRI_API_CLIENT_SECRET = ConfigurationManager.AppSettings["BRI_API_CLIENT_SECRET"];
        public static readonly string BRI_API_ACCOUNT = ConfigurationManager.AppSettings["BRI_API_ACCOUNT"];
        public static readonly string MM_URL_Dev = ConfigurationManager.AppSettings["MM_URL_Dev"];
        public static readonly string MM_USERNAME = ConfigurationManager.AppSettings["MM_USERNAME"];
        public static readonly string MM_PASSWORD = ConfigurationManager.AppSettings["MM_PASSWORD"];
        public static readonly string URL_IRIS = ConfigurationManager.AppSettings["URL_IRIS"];
        public static readonly string KEY_IRIS_CREATOR = ConfigurationManager.AppSettings["KEY_IRIS_CREATOR"];
        public static readonly string KEY_IRIS_APPROVAL = ConfigurationManager.AppSettings["KEY_IRIS_APPROVAL"];
        /// <summary>
        /// Kudo appends paths such as /v1/inquiry or /v1/product/catalog to this value.
        /// </summary>
        public static readonly string KUDO_URL = ConfigurationManager.AppSettings["KUDO_URL"];
        /// <summary>
        /// Joined with KUDO_API_KEY as "id:key", encoded as ASCII and then Base64, to form Kudo's
        /// Basic Authorization header.
        /// </summary>
        public static readonly string KUDO_CLIENT_ID = ConfigurationManager.AppSettings["KUDO_CLIENT_ID"];
        public static readonly string KUDO_API_KEY = ConfigurationManager.AppSettings["KUDO_API_KEY"];
        /// <summary>
        /// SMSGateway posts {to, message} to this value plus "/send".
        /// </summary>
        public static readonly string URL_SMS_GATEWAY = ConfigurationManager.AppSettings["URL_SMS_GATEWAY"];
        /// <summary>
        /// PushNotification posts to this value plus "/send", with PUSH_NOTIFICATION_KEY sent as
        /// "Authorization: key=" followed by that key.
        /// </summary>
        public static readonly string URL_PUSH_NOTIFICATION = ConfigurationManager.AppSettings["URL_PUSH_NOTIFICATION"];
        public static readonly string PUSH_NOTIFICATION_KEY = ConfigurationManager.AppSettings["PUSH_NOTIFICATION_KEY"];
        /// <summary>
        /// Xendit posts to this value plus "/disbursements".
        /// </summary>
        public static readonly string URL_XENDIT = ConfigurationManager.AppSettings["URL_XENDIT"];
        /// <summary>
        /// Used as the Basic user name with an empty password: the text "key:" is Base64-encoded.
        /// </summary>
        public static readonly string XENDIT_SECRET_KEY = ConfigurationManager.AppSettings["XENDIT_SECRET_KEY"];
        public static readonly string REVIEW_PHONE = ConfigurationManager.AppSettings["REVIEW_PHONE"];
        public static readonly string REVIEW_OTP = ConfigurationManager.AppSettings["REVIEW_OTP"];
    }
}
