/*
 * Declares a WCF contract for user operations. Apart from two void model operations, each one
 * takes a single string ss and returns OutputModel.
 */
namespace Talberex.Int.Script.Service.v2 {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface IUserV2 {
        /// <summary>
        /// These two void operations put vw_User and OTPModel into the contract's metadata, since
        /// the string-based operations below name no model types.
        /// </summary>
        [OperationContract] void vwuser(vw_User r);
        [OperationContract] void otp(OTPModel r);

        /// <summary>
        /// Each operation from here on takes only the string ss, so how it is read is decided by
        /// the implementation.
        /// </summary>
        [OperationContract] OutputModel login(string ss);
        [OperationContract] OutputModel verifyLogin(string ss);

        [OperationContract] OutputModel register(string ss);
        [OperationContract] OutputModel resendRegisterOtp(string ss);
        [OperationContract] OutputModel verifyRegister(string ss);

        [OperationContract] OutputModel getBalance(string ss);

        [OperationContract] OutputModel forgotPassword(string ss);
        [OperationContract] OutputModel verifyForgotPassword(string ss);
        [OperationContract] OutputModel getUserStatus(string ss);
        [OperationContract] OutputModel getVersion(string ss);
        [OperationContract] OutputModel checkDevice(string ss);

        [OperationContract] OutputModel getUser(string ss);

        [OperationContract] OutputModel changePassword(string ss);
        [OperationContract] OutputModel changePhoto(string ss);
        [OperationContract] OutputModel changePhone(string ss);
        [OperationContract] OutputModel verifyChangePhone(string ss);

    }
}
