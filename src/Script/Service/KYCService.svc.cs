/*
 * Declares the WCF contract for KYC data: one operation takes an option entity, one lists options
 * and one adds a KYC record, the last two returning OutputModel.
 */
using Talberex.Sec;
using System.Data.Entity;
using System.Data.SqlClient;
using System.ServiceModel;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;

namespace Talberex.Int.Script.Service
{
    [ServiceContract]
    public interface IKYC
    {
        [OperationContract]
        void KYCOptionModel(tblM_User_KYC_Option r);

        [OperationContract]
        OutputModel getKYCOption();

        [OperationContract]
        OutputModel addKYC(tblM_User_KYC kyc);
    }
}
