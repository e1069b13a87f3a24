namespace Talberex.Int.Model.Disburse.BNI
{
    /// <summary>
    /// Reply of the BNI OAuth token call; the code reads only the token.
    /// </summary>
    public class BNITokenResponse
    {
        public string access_token { get; set; }
    }
}
