using System;

namespace Talberex.Int.Model.Service
{
    /// <summary>
    /// Quote of a top-up paid in gold: the amount and its currency, the gold buy and sell prices,
    /// the fee, the total to pay, what arrives at the destination, and its weight in gold
    /// (WeighUnit, Weigh). Names as the callers spell them ("AmoutCurrency").
    /// </summary>
    public class GoldExchangeAmountCalculateModel
    {
        public string AmoutCurrency { get; set; }
        public double? Amount { get; set; }
        public string UniqCodeCurrency { get; set; }
        public double? UniqCode { get; set; }
        public double? BuyPrice { get; set; }
        public double? SellPrice { get; set; }
        public DateTime SellPriceUpdateDate { get; set; }
        public string AdminFeeCurrency { get; set; }
        public double? AdminFee { get; set; }
        public string TotalCurrency { get; set; }
        public double? Total { get; set; }
        public string TotalDestinationCurrency { get; set; }
        public double? TotalDestination { get; set; }
        public string WeighUnit { get; set; }
        public double? Weigh { get; set; }
    }

    /// <summary>
    /// Quote of a top-up through a crypto exchange or cash-deposit machine: the amount, the rate,
    /// the fee, the amount left after the fee (AmountConversion) and what it becomes at the
    /// destination, with the exchange's name, description and image.
    /// </summary>
    public class CryptoExchangeAmountCalculateModel
    {
        public string AmoutCurrency { get; set; }
        public double? Amount { get; set; }
        public string UniqCodeCurrency { get; set; }
        public double? UniqCode { get; set; }
        public string RateCurrency { get; set; }
        public double? Rate { get; set; }
        public DateTime RateUpdateDate { get; set; }
        public string AdminFeeCurrency { get; set; }
        public double? AdminFee { get; set; }
        public string TotalCurrency { get; set; }
        public double? Total { get; set; }
        public double? AmountConversion { get; set; }
        public string TotalDestinationCurrency { get; set; }
        public double? TotalDestination { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageURL { get; set; }
    }
}
