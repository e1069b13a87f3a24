namespace Talberex.Int.Model.Disburse.BNI
{
    /// <summary>
    /// clientId and accountNo are copied from KeyModel when the object is built; the signature, and
    /// for a balance call the account, are set per request.
    /// </summary>
    public class BNISignatureRequest
    {
        public string clientId = KeyModel.BNI_API_CLIENT_ID;
        public string accountNo = KeyModel.BNI_API_ACCOUNT;
        public string signature { get; set; }
    }

    /// <summary>
    /// Same defaults as the signature request, without the signature.
    /// </summary>
    public class BNIRequest
    {
        public string clientId = KeyModel.BNI_API_CLIENT_ID;
        public string accountNo = KeyModel.BNI_API_ACCOUNT;
    }

    public class BNITokenRequest
    {
        /// <summary>
        /// The field is static, so Newtonsoft.Json leaves it out of the serialized output.
        /// </summary>
        public static string grant_type = "client_credentials";
    }
}
