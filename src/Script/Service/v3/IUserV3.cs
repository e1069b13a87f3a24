/*
 * Declares the WCF contract for user accounts: registration, login, password, phone and photo
 * changes, balance and status lookups, device and version checks, PIN handling and VA calls. Most
 * operations take one string named ss and return OutputModel, while a few take model objects or
 * separately named values and return nothing.
 */
using Talberex.Int.Model.Service;

using Newtonsoft.Json;
using System.ServiceModel;
using Talberex.Int.Model;

namespace Talberex.Int.Script.Service.v3
{
    [ServiceContract]
    public interface IUserV3
    {
        /// <summary>
        /// vwuser, otp and kyctable take model types directly and return void, so callers get no
        /// result from them over the contract.
        /// </summary>
        [OperationContract]
        void vwuser(vw_User r);

        [OperationContract]
        void otp(OTPModel r);

        /// <summary>
        /// register, login, forgotPassword and changePhone each have a matching verify operation,
        /// but the contract sets no order between them, so any pairing is kept by the
        /// implementation.
        /// </summary>
        [OperationContract]
        OutputModel register(string ss);

        [OperationContract]
        OutputModel verifyRegister(string ss);

        [OperationContract]
        OutputModel login(string ss);

        [OperationContract]
        OutputModel verifyLogin(string ss);

        [OperationContract]
        OutputModel getBalance(string ss);

        [OperationContract]
        OutputModel forgotPassword(string ss);

        [OperationContract]
        OutputModel verifyForgotPassword(string ss);

        [OperationContract]
        OutputModel getUserStatus(string ss);

        [OperationContract]
        OutputModel getVersion(string ss);

        [OperationContract]
        OutputModel checkDevice(string ss);

        [OperationContract]
        OutputModel getUser(string ss);

        [OperationContract]
        OutputModel changePassword(string ss);

        [OperationContract]
        OutputModel changePhoto(string ss);

        [OperationContract]
        OutputModel changePhone(string ss);

        [OperationContract]
        OutputModel verifyChangePhone(string ss);

        /// <summary>
        /// countryAvailable is the only operation in this contract with no parameter.
        /// </summary>
        [OperationContract]
        OutputModel countryAvailable();
        [OperationContract]
        OutputModel resendRegisterOtp(string ss);

        /// <summary>
        /// updateVAName takes name and phone as separate strings and returns nothing, unlike the
        /// single-string pattern of the rest.
        /// </summary>
        [OperationContract]
        void updateVAName(string name, string phone);
        [OperationContract]
        OutputModel inquiryVA(string trxid);
        [OperationContract]
        OutputModel createVABNI(string uid);

        [OperationContract]
        void kyctable(tblM_User_KYC x);

        [OperationContract]
        OutputModel getUserStatusWithDetail(string uid);

        [OperationContract]
        OutputModel validatePIN(string ss);

        [OperationContract]
        OutputModel checkPIN(string ss);

        [OperationContract]
        OutputModel setPIN(string ss);
    }
}
