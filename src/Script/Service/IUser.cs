/*
 * Declares the WCF service contract for user accounts: registration, login and OTP verification,
 * balance, password and phone changes, device and version checks, profile photo and account-number
 * handling keyed by user id or phone. Most operations return OutputModel. The void ones that take
 * a model only bring that type into the contract's metadata.
 */
namespace Talberex.Int.Script.Service {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface IUser {
        /// <summary>
        /// Both account operations take only the user id string and return OutputModel, so the
        /// caller does not supply any account details.
        /// </summary>
        [OperationContract] OutputModel recreateBNIVAByUserID(string uid);
        [OperationContract] OutputModel createBNIVAByUserID(string uid);

        [OperationContract] void viewUserCountryModel(vw_User_Country r);
        [OperationContract] OutputModel countryAvailable();

        [OperationContract] OutputModel register(vw_User use);
        [OperationContract] OutputModel login(vw_User use);
        [OperationContract] OutputModel verify(OTPModel use);

        [OperationContract] void balanceModel(tblM_User_Balance b);
        [OperationContract] OutputModel getBalance(string uid);

        /// <summary>
        /// Takes cc and phone as two separate strings, unlike verifyForgotPassword, which takes a
        /// whole PasswordForgotModel.
        /// </summary>
        [OperationContract] OutputModel forgotPassword(string cc, string phone);
        [OperationContract] OutputModel verifyForgotPassword(PasswordForgotModel use);
        [OperationContract] OutputModel changePassword(PasswordChangeModel pas);
        [OperationContract] OutputModel changePhone(PhoneChangeModel pho);
        [OperationContract] OutputModel verifyChangePhone(PhoneChangeModel pho);
        [OperationContract] OutputModel getUserStatus(string uid);
        [OperationContract] OutputModel getVersion(tblM_Version ver);
        [OperationContract] OutputModel checkDevice(tblM_User_Device dev);

        /// <summary>
        /// Returns nothing and is not one-way, so the caller can learn of a failure only through a
        /// WCF fault.
        /// </summary>
        [OperationContract] void changeBNIVAName(string phone);

        [OperationContract] OutputModel getUser(string userid);

        [OperationContract] OutputModel changePhoto(tblM_User use);
    }
}
