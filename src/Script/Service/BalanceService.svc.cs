/*
 * Declares the WCF contract for balance work: moving pending balance, refunds, settlement entries
 * and adjustments, a BRI balance read and balance backups. Every member is an operation and none
 * sets IsOneWay, so callers of the void ones still wait for them to finish.
 */
using System;
using System.ServiceModel;
using Talberex.Int.Model;
using Talberex.Int.Model.Service;

namespace Talberex.Int.Script.Service
{
    [ServiceContract]
    public interface IBalance
    {
        [OperationContract]
        OutputModel addBalanceFromPendingBalance();

        /// <summary>
        /// Of the two refund operations, refundBalance returns an OutputModel, while refundBal
        /// takes the ids and returns nothing.
        /// </summary>
        [OperationContract]
        OutputModel refundBalance(string userid, string traid);

        [OperationContract]
        void refundBal(string uid, string tid);

        [OperationContract]
        void addSettlement(string type, string traid, double balpre, double bal, double balhol);

        [OperationContract]
        void initialSettlement();

        [OperationContract]
        void initialSettlementBackup();

        /// <summary>
        /// Takes the same three balance figures as addSettlement, plus the user, an amount and a
        /// created date supplied by the caller.
        /// </summary>
        [OperationContract]
        void adjustBalanceSettlement(string userid, string type, double amount, double balpre, double bal, double balhol, DateTime createdDate);

        [OperationContract]
        void getBRIBalance();

        [OperationContract]
        void backupBalance();

        [OperationContract]
        void setBackupBalanceZero();
    }
}
