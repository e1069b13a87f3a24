/*
 * Carriers for phone and password changes, forgotten-password and one-time-code records, a
 * remittance amount breakdown, and a set of status strings. The classes only hold values and have
 * no behaviour.
 */
using System;

namespace Talberex.Int.Model.Service
{
    /// <summary>
    /// A phone change pairs the current Password with the new calling code and phone number, plus
    /// an OTP and its Session.
    /// </summary>
    public class PhoneChangeModel
    {
        public string UserID { get; set; }
        public string Password { get; set; }
        public string NewCallingCode { get; set; }
        public string NewPhone { get; set; }
        public string OTP { get; set; }
        public string Session { get; set; }
    }

    public class PasswordChangeModel
    {
        public string UserID { get; set; }
        public string Password { get; set; }
        public string NewPassword { get; set; }
    }

    /// <summary>
    /// DateCreated and DateExpired are non-nullable, so an unset value reads as default(DateTime)
    /// rather than null.
    /// </summary>
    public class PasswordForgotModel
    {
        public string UserID { get; set; }
        public string OTP { get; set; }
        public string Session { get; set; }
        public string Password { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateExpired { get; set; }
    }

    /// <summary>
    /// The same OTP, Session and date pair as PasswordForgotModel, keyed here by Phone; the dates
    /// again default to default(DateTime) when unset.
    /// </summary>
    public class OTPModel
    {
        public string UserID { get; set; }
        public string Phone { get; set; }
        public string OTP { get; set; }
        public string Session { get; set; }
        public DateTime DateCreated { get; set; }
        public DateTime DateExpired { get; set; }
    }

    /// <summary>
    /// Each figure is a nullable double paired with its own currency string, so a null amount stays
    /// distinct from 0. Total and TotalDestination carry separate currencies.
    /// </summary>
    public class RemittanceAmountCalculateModel
    {
        public string RemittanceID { get; set; }
        public string AmoutCurrency { get; set; }
        public double? Amount { get; set; }
        public string RateCurrency { get; set; }
        public double? Rate { get; set; }
        public string AdminFeeCurrency { get; set; }
        public double? AdminFee { get; set; }
        public string UniqCodeCurrency { get; set; }
        public double? UniqCode { get; set; }
        public string TotalCurrency { get; set; }
        public double? Total { get; set; }
        public string TotalDestinationCurrency { get; set; }
        public double? TotalDestination { get; set; }

        /// <summary>
        /// Holds a tblM_Remittance object next to RemittanceID; nothing here keeps the two
        /// consistent.
        /// </summary>
        public tblM_Remittance Remittance { get; set; }
    }

    /// <summary>
    /// Status values are lowercase, and some contain spaces, such as "payment confirmation", "on
    /// process" and "on hold". Any comparison must use this exact text.
    /// </summary>
    public class StatusModel
    {
        public const string Created = "created";
        public const string Expired = "expired";
        public const string Pending = "pending";
        public const string Reject = "reject";
        public const string Failed = "failed";
        public const string PaymentConfirm = "payment confirmation";
        public const string Paid = "paid";
        public const string OnProcess = "on process";
        public const string Sent = "sent";
        public const string Done = "done";
        public const string Success = "success";
        public const string Completed = "completed";
        public const string OnHold = "on hold";
    }
}
