/*
 * Describes a disposable fiscal printer driver whose commands each return a bool. State such as
 * cash, card, SN, last receipt number, SmenNum and driver status is exposed through read-only
 * properties. GetFailed returns a DriverResult.
 */
using Ralsafen.Payment.Data.Entities;
using Ralsafen.Payment.Data.Models;
using Ralsafen.Payment.Services;
using System;

namespace Ralsafen.Payment.Core.Application.Driver
{
    public interface IArtsoftProvider : IDisposable
    {
        public DriverStatus DriverStatus { get; }

        public double Cash { get; }

        public string SN { get; }

        public int LastReceiptNum { get; }
        public double Card { get; }

        public int SmenNum { get; }
        bool beginFiscalReceipt(int checkType, string cashierName);

        bool endFiscalReceipt();

        DriverResult GetFailed();

        bool printDuplicateReceipt();

        bool printPeriodicReport(int type, string from, string to);

        bool printReport(int type);

        bool printNullReceipt();

        bool printRecCash(double sum);

        bool printRecItem(string name, double price, double count, 
            int tax, double sumDiscount, double perDiscount);

        bool printRecTotal(double sum, int type);

        bool printRecVoid();

        bool printXReport();

        bool printZReport();

        bool Start();
        /// <summary>
        /// Card totals come in three forms: raw terminal fields with a double sum, or a decimal sum
        /// paired with either a PosTransaction or GambitPaymentInformation.
        /// </summary>
        bool printRecTotalCard(double sum, string merchId, string terminalId, double com,
            string oper, string epz, string plat, string avtor, string rrn);

        bool printRecTotalCard(decimal sum, PosTransaction transaction);
        bool printRecTotalCard(decimal sum, GambitPaymentInformation transaction);
    }
}
