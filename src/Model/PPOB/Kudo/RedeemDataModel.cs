/*
 * Redeem details. expiry_date is nullable, so a missing expiry stays null instead of taking a
 * default date.
 */
using System;

namespace Talberex.Int.Model.PPOB.Kudo
{
    public class RedeemDataModel
    {
        public string code { get; set; }

        public DateTime? expiry_date { get; set; }

        public object payment_receipt { get; set; }

        public string redeem_instruction { get; set; }
    }
}
