/*
 * Records a suspicion case about a user with a subject, a description and password fields. It
 * moves through suspected, investigated and solved stages, each with its own date, and has five
 * free string parameters.
 */
using System;

namespace Talberex.Int
{
    public class tblT_User_Check
    {
        public tblT_User_Check() { }

        public string ID { get; set; }
        public string UserID { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Password { get; set; }
        public string CurrentPassword { get; set; }
        public Nullable<System.DateTime> DateSuspected { get; set; }
        /// <summary>
        /// isInvestigated and isSolved are nullable ints stored beside their dates, and nothing
        /// here keeps a flag and its date in step.
        /// </summary>
        public Nullable<int> isInvestigated { get; set; }
        public Nullable<System.DateTime> DateInvestigated { get; set; }
        public Nullable<int> isSolved { get; set; }
        public Nullable<System.DateTime> DateSolved { get; set; }
        public string Param1 { get; set; }
        public string Param2 { get; set; }
        public string Param3 { get; set; }
        public string Param4 { get; set; }
        public string Param5 { get; set; }

    }
}
