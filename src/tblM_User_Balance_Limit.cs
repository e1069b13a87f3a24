/*
 * Holds limits for one type: a maximum balance, MaxTransaction as a double and
 * MaxTransactionInTotal as an int.
 */
using System;

namespace Talberex.Int
{
    public class tblM_User_Balance_Limit
    {
        public string Type { get; set; }
        public Nullable<double> MaxBalance { get; set; }
        public Nullable<double> MaxTransaction { get; set; }
        public Nullable<int> MaxTransactionInTotal { get; set; }
    }
}
