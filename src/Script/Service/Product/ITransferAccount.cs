/*
 * Declares a WCF contract for transfers between accounts: admin fees, transfer categories, and
 * looking up a user by phone.
 */
namespace Talberex.Int.Script.Service.Product {
    using System.ServiceModel;
    using Model.Service;

    [ServiceContract]
    public interface ITransferAccount {
        [OperationContract] void adminFeeModel(tblM_Product_AdminFee r);
        [OperationContract] OutputModel getAdminFee();

        [OperationContract] void categoryModel(tblM_Product_Transfer_Category r);
        [OperationContract] OutputModel getCategory();

        /// <summary>
        /// Takes a whole vw_User rather than a phone string, so the phone travels inside that
        /// model.
        /// </summary>
        [OperationContract] OutputModel getUserByPhone(vw_User use);
    }
}
