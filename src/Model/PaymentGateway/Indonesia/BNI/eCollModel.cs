/*
 * Outer envelope for the e-collection calls: the request wraps a string data payload, the response
 * returns status, data and message, and eCollStatusResponse lists the status codes.
 */
namespace Talberex.Int.Model.PaymentGateway.Indonesia.BNI
{
    public class eCollRequest
    {
        /// <summary>
        /// Both fields are read from KeyModel each time an instance is created.
        /// </summary>
        public string client_id = KeyModel.BNI_ECOLLECTION_CLIENT_ID;
        public string prefix = KeyModel.BNI_ECOLLECTION_PREFIX;
        public string data { get; set; }
    }

    public class eCollResponse
    {
        public string status { get; set; }
        public string data { get; set; }
        public string message { get; set; }
    }

    /// <summary>
    /// The codes are strings, so their leading zeros are kept. Compare eCollResponse.status against
    /// them as text; for example, Success is "000".
    /// </summary>
    public class eCollStatusResponse
    {
        public const string Success = "000";
        public const string InvalidParameter = "001";
        public const string NotAllowed = "002";
        public const string NotFound = "004";
        public const string NotDefined = "005";
        public const string InvalidVA = "006";
        public const string TechnicalFailure = "008";
        public const string UnexpectedError = "009";
        public const string Timeout = "010";
        public const string SystemOffline = "997";
        public const string HeaderNotDefined = "998";
        public const string InternalError = "999";
    }
}
