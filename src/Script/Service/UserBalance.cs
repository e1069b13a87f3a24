/*
 * Holds a user's ID and two float amounts, Balance and BalanceHold, as plain settable properties.
 */
namespace Talberex.Int.Script.Service
{
    using Talberex.Int.Model.Service;
    using System;
    using System.Data.SqlClient;

    public class UserBalance
    {
        public String UserID { get; set; }
        public float Balance { get; set; }
        public float BalanceHold { get; set; }
    }
}
