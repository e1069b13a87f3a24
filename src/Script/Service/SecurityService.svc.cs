/*
 * Declares the WCF contract for a mix of security and integration operations: phone and password
 * checks, account checks, SMS sending, BNIVA creation and updates, Iris detail lookup, push
 * notification tests, string encoding and encryption pairs, BRI transfer and balance calls, key
 * updates, and fraud and timing checks. Every member is a request-reply operation, so callers of
 * the void ones still wait for them to finish.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel;
using System.Web;
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Model.Disburse.BNI;
using Talberex.Int.Model.Disburse.BNI.GetBalance;
using Talberex.Int.Model.Disburse.BNI.InHouseInquiry;
using Talberex.Int.Model.Disburse.BNI.Transfer;
using Talberex.Int.Model.Disburse.BRI.Account;
using Talberex.Int.Model.Disburse.BRI.AccountValidation;
using Talberex.Int.Model.Disburse.BRI.Transfer;
using Talberex.Int.Model.Disburse.BRI.TransferOther;
using Talberex.Int.Model.Disburse.Iris;
using Talberex.Int.Model.Disburse.MM;
using Talberex.Int.Model.Service;
using Talberex.Int.Model.Disburse.Raya.Account;
using Talberex.Int.Model.Disburse.Raya.AccountValidation;
using Talberex.Int.Model.Disburse.Raya.AccountValidationOther;
using Talberex.Int.Model.Disburse.Raya.Transfer;
using Talberex.Int.Model.Disburse.Raya.TransferOther;
using Talberex.Sec;

namespace Talberex.Int.Script.Service
{
	[ServiceContract]
    public interface ISecurity
    {
		[OperationContract]
		bool validateAID(string phone, string aid);

		[OperationContract]
        string checkAccount(string code, string acc);

		[OperationContract]
		void sendSMSWorldwide(string callingcode, string phone, string message);

		[OperationContract]
		void createBNIVAByUserID(string uid);

		[OperationContract]
		void getIrisDetail(string id);

		[OperationContract]
		bool testPushNotif();

		[OperationContract]
		bool validate(string phone, string password);

		[OperationContract]
		string base64Encode(string str);

		[OperationContract]
		string base64Decode(string str);

		/// <summary>
		/// Three string pairs follow, for app, database and conversion between the two; each takes
		/// and returns a string.
		/// </summary>
		[OperationContract]
		string encryptapp(string str);

		[OperationContract]
		string decryptapp(string str);

		[OperationContract]
		string encryptdb(string str);

		[OperationContract]
		string decryptdb(string str);

		[OperationContract]
		string dbtoapp(string str);

		[OperationContract]
		string apptodb(string str);

		[OperationContract]
		bool createBNIVATest(string name, string phone);

		/// <summary>
		/// The amount is a float, which holds about seven significant digits, so 123456789 arrives
		/// as 123456792.
		/// </summary>
		[OperationContract]
		void testTransferBRI(float amount);

		[OperationContract]
		void getBalanceBRI(string account);

		[OperationContract]
		void updateVAExpired();

		[OperationContract]
		bool createBNIVACompany(string name, string id);

		[OperationContract]
		void updateKeyDB();

		[OperationContract]
		bool checkTimeTransaction(string userid);

		[OperationContract]
		void checkFraudLogin();

		/// <summary>
		/// The only operation here that returns an int.
		/// </summary>
		[OperationContract]
		int initialTopupDestination();

		[OperationContract]
		void updateVAName(string name, string phone);

		/// <summary>
		/// Unlike createBNIVAByUserID, it returns a string and takes a name and phone along with
		/// the user id.
		/// </summary>
		[OperationContract]
		string createBNIVAMitra(string uid, string name, string phone);
	}
}
