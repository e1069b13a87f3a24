namespace Talberex.Int.Model.Disburse.BRI {
	/// <summary>
	/// Reply of the BRI OAuth client-credentials call; the code reads only the token.
	/// </summary>
	public class BRITokenResponse {
		public string access_token { get; set; }
	}
}
