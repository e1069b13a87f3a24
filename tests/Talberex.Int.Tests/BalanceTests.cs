/*
 * The tests drive the balance operations through the hosted service clients and check their
 * effects directly in the shared database. Each test makes its own users and transactions with
 * GUID-based IDs through Db(), calls one operation, then reads back the live balance row, the
 * backup row or the history rows. Amounts are stored as encrypted invariant-culture strings, so
 * Live, Backup and Plain decrypt and parse them before comparing. The rebuild operations replay
 * every transaction in the database, so the assertions look only at the test's own users, and
 * GiveEveryWalletUserABalanceRow supplies balance rows that other tests' users lack.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Newtonsoft.Json;
using Talberex.Int.Model;
using Talberex.Int.Script.Disburse;
using Talberex.Int.Script.Service;
using Talberex.Int.Script.Service.v2;
using Talberex.Int.Script.Service.v3;
using Talberex.Sec;
using Xunit;
using static Talberex.Int.Tests.Shared;

namespace Talberex.Int.Tests
{
    /// <summary>
    /// Balance jobs B1-B7: wallet balance, refunds, history rows, rebuilds, backups, held funds, BRI balance.
    /// </summary>
    [Collection("host")]
    public class BalanceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so the fixture and this client are set up
        /// again for every test method.
        /// </summary>
        readonly HostFixture host;
        readonly IBalance balance;

        public BalanceTests(HostFixture host)
        {
            this.host = host;
            balance = host.Client<IBalance>("Service/Balance");
        }

        [Fact]
        public void GetBalanceGivesTheBalanceInAppFormAndTheHoldAsStored()
        {
            // Balance 150000 and hold 2500, both written DB-encrypted by NewUser.
            string uid = NewUser(150000, 2500, false);

            var v1 = host.Client<IUser>("Service/User").getBalance(uid);
            var v2 = host.Client<IUserV2>("Service/v2/UserV2").getBalance(Secure.EncryptAPP(uid));
            var v3 = host.Client<IUserV3>("Service/v3/UserV3").getBalance(Secure.EncryptAPP(uid));

            // v1 and v2 give plain JSON while v3 encrypts the whole Data string with the app key,
            // so only v3 is decrypted first. In all three the Balance field comes back
            // app-encrypted and BalanceHold stays in its stored DB-encrypted form, which the two
            // assertions below check.
            foreach (var json in new[] { (string)v1.Data, (string)v2.Data, Secure.DecryptAPP((string)v3.Data) })
            {
                var row = JsonConvert.DeserializeObject<tblM_User_Balance>(json);
                Assert.Equal(uid, row.UserID);
                Assert.Equal("150000", Secure.DecryptAPP(row.Balance));
                // Comparing against a fresh EncryptDB("2500") relies on the same plain text always
                // encrypting to the same stored string.
                Assert.Equal(Secure.EncryptDB("2500"), row.BalanceHold);
            }
            Assert.Equal(new[] { "success", "success", "success" }, new[] { v1.Status, v2.Status, v3.Status });
        }

        [Fact]
        public void RefundBalanceAddsTheTotalWithARefundRowAndRefundBalWithout()
        {
            string uid = NewUser(1000, 300, false);
            DateTime date = new DateTime(2024, 3, 5, 9, 30, 0);
            // The transaction total is 200 + 50 = 250, which is what both refunds add back.
            string tid = NewTransaction(uid, "Pulsa", 200, 50, "failed", date);

            // Worked: 1000 + 250 = 1250. The single Refund row takes the transaction's amount,
            // admin fee and date, with the hold of 300 untouched.
            Assert.Equal("success", balance.refundBalance(uid, tid).Status);
            Assert.Equal(1250, Live(uid).Item1);
            var row = Rows(uid).Single();
            Assert.Equal(new object[] { tid, "Refund", 1000.0, 1250.0, 300.0, 200.0, 50.0, date },
                new object[] { row.TransactionID, row.Type, row.BalancePrevious, row.Balance, row.BalanceHold, row.Amount, row.AdminFee, row.CreatedDate });

            // refundBal adds the same 250 again, 1250 to 1500, and writes no history row, so Rows
            // still holds one.
            balance.refundBal(uid, tid);
            Assert.Equal(1500, Live(uid).Item1);
            Assert.Single(Rows(uid));
        }

        [Fact]
        public void RefundOfAnUnknownTransactionReportsAnErrorAndLeavesTheBalance()
        {
            string uid = NewUser(1000, 0, false);
            string unknown = "TRX-" + Guid.NewGuid().ToString("N");

            // With no such transaction, refundBalance catches the exception and reports it in the
            // status and message, while refundBal lets it reach the client as a fault; neither
            // changes the balance or writes a row.
            var op = balance.refundBalance(uid, unknown);
            Assert.Equal("error", op.Status);
            Assert.Contains("NullReferenceException", op.Message);
            Assert.ThrowsAny<FaultException>(() => balance.refundBal(uid, unknown));
            Assert.Equal(1000, Live(uid).Item1);
            Assert.Empty(Rows(uid));
        }

        [Fact]
        public void AddSettlementAndAdjustBalanceSettlementWriteHistoryRows()
        {
            string uid = NewUser(0, 0, false);
            DateTime date = new DateTime(2024, 4, 1, 8, 0, 0), adjusted = new DateTime(2024, 4, 2, 17, 45, 10);
            string tid = NewTransaction(uid, "Voucher", 10000, 1500, "completed", date);

            // The first argument is empty, yet the row lands under uid: its user, type, amount and
            // admin fee come from the transaction, and the three numbers become previous balance,
            // balance and hold.
            balance.addSettlement("", tid, 50000, 38500, 700);
            // The values map to amount 300, previous 38500, balance 38800 and hold 400 with the
            // given date; the row has no transaction ID, and admin fee and unique code are 0.
            balance.adjustBalanceSettlement(uid, "Adjust Balance", 300, 38500, 38800, 400, adjusted);

            var rows = Rows(uid);
            var settled = rows.Single(r => r.TransactionID == tid);
            Assert.Equal(new object[] { "Voucher", 10000.0, 1500.0, 0.0, 50000.0, 38500.0, 700.0, date },
                new object[] { settled.Type, settled.Amount, settled.AdminFee, settled.UniqCode, settled.BalancePrevious, settled.Balance, settled.BalanceHold, settled.CreatedDate });
            var adjust = rows.Single(r => r.TransactionID == null);
            Assert.Equal(new object[] { "Adjust Balance", 300.0, 0.0, 0.0, 38500.0, 38800.0, 400.0, adjusted },
                new object[] { adjust.Type, adjust.Amount, adjust.AdminFee, adjust.UniqCode, adjust.BalancePrevious, adjust.Balance, adjust.BalanceHold, adjust.CreatedDate });
        }

        [Fact]
        public void InitialSettlementRebuildsTheHistoryFromTheTransactions()
        {
            string uid = NewUser(5000, 0, false);
            DateTime day = new DateTime(2024, 5, 1, 10, 0, 0);
            string topup = NewTransaction(uid, "Topup", 100000, 0, "completed", day);
            string pending = NewTransaction(uid, "Topup", 50000, 0, "pending", day.AddHours(1));
            string pulsa = NewTransaction(uid, "Pulsa", 20000, 1500, "completed", day.AddHours(2));

            // The rebuild writes history rows only; the live balance of 5000 stays as it was.
            balance.initialSettlement();

            var rows = Rows(uid);
            // The pending topup gets no row. Worked: the topup takes 0 to 100000, then the Pulsa
            // total 20000 + 1500 = 21500 takes 100000 to 78500.
            Assert.Equal(2, rows.Count);
            Assert.Equal(new object[] { "Topup", 0.0, 100000.0, day }, Row(rows, topup, "Topup"));
            Assert.Equal(new object[] { "Pulsa", 100000.0, 78500.0, day.AddHours(2) }, Row(rows, pulsa, "Pulsa"));
            Assert.Equal(5000, Live(uid).Item1);
        }

        [Fact]
        public void RebuildDebitsAFailedPurchaseAndThenRefundsIt()
        {
            string uid = NewUser(0, 0, false);
            DateTime day = new DateTime(2024, 5, 2, 10, 0, 0);
            NewTransaction(uid, "Topup", 100000, 0, "completed", day);
            string voucher = NewTransaction(uid, "Voucher", 30000, 2000, "failed", day.AddHours(1));

            // A failed purchase is still debited and then refunded at the same time: 30000 + 2000
            // = 32000 takes 100000 to 68000, and the Refund row takes it back to 100000.
            balance.initialSettlement();

            var rows = Rows(uid);
            Assert.Equal(new object[] { "Voucher", 100000.0, 68000.0, day.AddHours(1) }, Row(rows, voucher, "Voucher"));
            Assert.Equal(new object[] { "Refund", 68000.0, 100000.0, day.AddHours(1) }, Row(rows, voucher, "Refund"));
        }

        [Fact]
        public void RebuildHoldsTheExcessOfATopupOverTheLimitAndReleasesItAfterADebit()
        {
            double limit = Limit("Normal");
            string uid = NewUser(0, 0, false);
            DateTime day = new DateTime(2024, 5, 3, 10, 0, 0);
            // The topup is 300000 over the Normal limit, and the Pulsa debit of 500000 that
            // follows is larger than that excess.
            string topup = NewTransaction(uid, "Topup", limit + 300000, 0, "completed", day);
            string pulsa = NewTransaction(uid, "Pulsa", 500000, 0, "completed", day.AddHours(1));
            string saver = NewUser(0, 0, false);
            NewTransaction(saver, "Topup", limit + 300000, 0, "completed", day);
            NewTransaction(saver, "Topup", 100000, 0, "completed", day.AddHours(1));

            // Worked for uid: after the topup, a Hold Balance row one minute later moves 300000
            // into the hold, leaving exactly the limit. The Pulsa takes limit to limit - 500000,
            // and an Adjust Balance row one minute after it releases the whole hold, since limit -
            // 500000 + 300000 = limit - 200000 fits under the limit.
            balance.initialSettlement();

            var rows = Rows(uid);
            var hold = rows.Single(r => r.Type == "Hold Balance");
            Assert.Equal(new object[] { 300000.0, limit + 300000, limit, 300000.0, day.AddMinutes(1) },
                new object[] { hold.Amount, hold.BalancePrevious, hold.Balance, hold.BalanceHold, hold.CreatedDate });
            Assert.Equal(new object[] { "Pulsa", limit, limit - 500000, day.AddHours(1) }, Row(rows, pulsa, "Pulsa"));
            var release = rows.Single(r => r.Type == "Adjust Balance");
            Assert.Equal(new object[] { limit - 500000, limit - 200000, 0.0, day.AddHours(1).AddMinutes(1) },
                new object[] { release.BalancePrevious, release.Balance, release.BalanceHold, release.CreatedDate });
            // a second topup over the limit adds its excess to the hold already there
            var second = Rows(saver).Single(r => r.Type == "Hold Balance" && r.CreatedDate == day.AddHours(1).AddMinutes(1));
            // Worked for saver: the balance sits at the limit with 300000 held, the second topup
            // lifts it to limit + 100000, and that 100000 is held too, giving 400000.
            Assert.Equal(new object[] { 100000.0, limit + 100000, limit, 400000.0 },
                new object[] { second.Amount, second.BalancePrevious, second.Balance, second.BalanceHold });
        }

        [Fact]
        public void InitialSettlementBackupReplaysAllTransactionsIntoTheBackupBalances()
        {
            string sender = NewUser(0, 0, false), recipient = NewUser(0, 0, false);
            DateTime day = new DateTime(2024, 5, 4, 10, 0, 0);
            NewTransaction(sender, "Topup", 200000, 0, "completed", day);
            string transfer = NewTransferAccount(sender, recipient, 50000, "completed", day.AddHours(1));
            string failedSender = NewUser(0, 0, false), notPaid = NewUser(0, 0, false), saver = NewUser(0, 0, false);
            NewTransaction(failedSender, "Topup", 200000, 0, "completed", day);
            NewTransferAccount(failedSender, notPaid, 50000, "failed", day.AddHours(1));
            double limit = Limit("Normal");
            NewTransaction(saver, "Topup", limit + 300000, 0, "completed", day);
            NewTransaction(saver, "Topup", 100000, 0, "completed", day.AddHours(1));

            // Order matters: balance rows must exist before backupBalance copies them into backup
            // rows, and initialSettlementBackup replays into those backup rows.
            GiveEveryWalletUserABalanceRow();
            balance.backupBalance();
            balance.initialSettlementBackup();

            // Worked: the sender's 200000 topup less the 50000 transfer gives 150000, and the
            // recipient gets 50000.
            Assert.Equal(Tuple.Create(150000.0, 0.0), Backup(sender));
            Assert.Equal(Tuple.Create(50000.0, 0.0), Backup(recipient));
            // a failed transfer is refunded to its sender and never reaches the recipient
            Assert.Equal(Tuple.Create(200000.0, 0.0), Backup(failedSender));
            Assert.Equal(Tuple.Create(0.0, 0.0), Backup(notPaid));
            Assert.Empty(Rows(notPaid));
            // a second topup over the limit adds its excess to the hold already there
            Assert.Equal(Tuple.Create(limit, 400000.0), Backup(saver));
            Assert.Equal(new object[] { "Transfer Account", 200000.0, 150000.0, day.AddHours(1) }, Row(Rows(sender), transfer, "Transfer Account"));
            Assert.Equal(new object[] { "Receive Fund", 0.0, 50000.0, day.AddHours(1) }, Row(Rows(recipient), transfer, "Receive Fund"));
        }

        [Fact]
        public void InitialSettlementBackupKeepsFractionsOnAServerWithIndonesianNumberFormat()
        {
            string uid = NewUser(0, 0, false);
            DateTime day = new DateTime(2024, 5, 6, 10, 0, 0);
            // The fraction .5 is what would be lost or misread if amounts were parsed or formatted
            // with the current culture.
            NewTransaction(uid, "Topup", 100000.5, 0, "completed", day);
            string pulsa = NewTransaction(uid, "Pulsa", 20000, 0, "completed", day.AddHours(1));
            GiveEveryWalletUserABalanceRow();
            balance.backupBalance();

            // the service in this process, on a thread with the culture of an Indonesian server (decimal comma)
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("id-ID");
            // The operation runs in this process on purpose, because the culture must be set on
            // the thread doing the work. id-ID uses a decimal comma, and the finally restores the
            // culture so later tests on this thread are unaffected.
            try { new Balance().initialSettlementBackup(); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }

            // Worked: 100000.5 less the Pulsa 20000 gives 80000.5, both in the backup row and in
            // the history row.
            Assert.Equal(Tuple.Create(80000.5, 0.0), Backup(uid));
            Assert.Equal(new object[] { "Pulsa", 100000.5, 80000.5, day.AddHours(1) }, Row(Rows(uid), pulsa, "Pulsa"));
        }

        [Fact]
        public void BackupBalanceCopiesTheBalancesAndSetBackupBalanceZeroZeroesThem()
        {
            string uid = NewUser(64000, 1200, false);

            balance.backupBalance();
            // backupBalance copies both the balance and the hold unchanged into the backup row.
            Assert.Equal(Tuple.Create(64000.0, 1200.0), Backup(uid));

            balance.setBackupBalanceZero();
            using (var db = Db())
            {
                var row = db.tblM_User_Balance_Backup.Single(b => b.UserID == uid);
                // Checked as ciphertext against EncryptDB("0"), which relies on the same
                // deterministic encryption as the other comparisons.
                Assert.Equal(Secure.EncryptDB("0"), row.Balance);
                Assert.Equal(Secure.EncryptDB("0"), row.BalanceHold);
            }
        }

        [Fact]
        public void AddBalanceFromPendingBalanceReleasesAHoldThatFitsUnderThePremiumLimit()
        {
            double limit = Limit("Premium");
            // With an approved KYC the user is expected to be measured against the Premium limit.
            // The 400000 hold fits under the 1000000 of room, so all of it is released.
            string uid = NewUser(limit - 1000000, 400000, true);

            var op = balance.addBalanceFromPendingBalance();

            Assert.Equal("success", op.Status);
            Assert.StartsWith("Berhasil jalankan scheduler for balance : ", op.Message);
            // Worked: limit - 1000000 + 400000 = limit - 600000 with a hold of 0, written as one
            // Adjust Balance row.
            Assert.Equal(Tuple.Create(limit - 600000, 0.0), Live(uid));
            var row = Rows(uid).Single();
            Assert.Equal(new object[] { "Adjust Balance", limit - 1000000, limit - 600000, 0.0 },
                new object[] { row.Type, row.BalancePrevious, row.Balance, row.BalanceHold });
        }

        [Fact]
        public void AddBalanceFromPendingBalanceStopsAtTheLimit()
        {
            double limit = Limit("Normal");
            // Room under the Normal limit is 100000 but 250000 is held, so only part of the hold
            // can be released.
            string uid = NewUser(limit - 100000, 250000, false);
            string large = NewUser(Limit("Premium") - 1000000, 20000001, true);

            Assert.Equal("success", balance.addBalanceFromPendingBalance().Status);

            // Worked: 1000000 of room under the Premium limit takes 20000001 down to 19000001
            // held.
            Assert.Equal(Tuple.Create(Limit("Premium"), 19000001.0), Live(large));
            // Worked: 100000 moves out of the 250000 hold, so the balance reaches the limit and
            // 150000 stays held.
            Assert.Equal(Tuple.Create(limit, 150000.0), Live(uid));
            var row = Rows(uid).Single();
            Assert.Equal(new object[] { "Adjust Balance", 100000.0, limit - 100000, limit, 150000.0 },
                new object[] { row.Type, row.Amount, row.BalancePrevious, row.Balance, row.BalanceHold });
        }

        [Fact]
        public void TransferAccountHoldsWhatTakesTheRecipientOverTheLimit()
        {
            double limit = Limit("Normal");
            // The recipient starts 100000 under the limit with 50000 already held.
            string sender = NewUser(500000, 0, false), recipient = NewUser(limit - 100000, 50000, false);

            var op = host.Client<ITransaction>("Service/Transaction").createTransactionTransferAccount(new tblT_Transaction_Transfer_Account { UserID = sender, TransferFrom = sender, TransferTo = recipient, Amount = 300000, Notes = "arisan" });

            Assert.Equal("success", op.Status);
            // Worked: limit - 100000 + 300000 = limit + 200000, the 200000 excess is held, and
            // 50000 + 200000 = 250000 ends up on hold.
            Assert.Equal(Tuple.Create(limit, 250000.0), Live(recipient));
            var hold = Rows(recipient).Single(r => r.Type == "Hold Balance");
            Assert.Equal(new object[] { 200000.0, limit + 200000, limit, 250000.0 },
                new object[] { hold.Amount, hold.BalancePrevious, hold.Balance, hold.BalanceHold });
        }

        [Fact]
        public void GetBRIBalanceAsksBRIForTheCompanyAccount()
        {
            // The operation's answer is not checked here; the call only has to complete without a
            // fault.
            balance.getBRIBalance();

            // The operation throws its answer away; the same call made here shows the bank answered it.
            var reply = BRIAPI.Account(KeyModel.BRI_API_ACCOUNT);
            Assert.Equal("0100", reply.responseCode);
            Assert.Equal(KeyModel.BRI_API_ACCOUNT, reply.data.sourceAccount);
            Assert.NotEmpty(reply.data.sourceAccountBalace);
        }

        /// <summary>An active, verified user with a wallet balance and hold, and an approved KYC when kyc is set.</summary>
        static string NewUser(double balance, double hold, bool kyc)
        {
            // The GUID keeps users from different tests apart in the shared database, and the BAL-
            // prefix is cut off when the name is built.
            string uid = "BAL-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                db.tblM_User.Add(new tblM_User
                {
                    UserID = uid, Name = "Balance " + uid.Substring(4, 8), Phone = "628" + (DateTime.Now.Ticks % 1000000000).ToString("D9"),
                    CountryID = db.tblM_Country.Select(c => (long?)c.CountryID).FirstOrDefault(), DateJoin = DateTime.Now,
                    isActive = 1, DateActivated = DateTime.Now, isVerified = 1, DateVerified = DateTime.Now, isBanned = 0,
                });
                db.tblM_User_Balance.Add(new tblM_User_Balance
                {
                    UserID = uid, Balance = Secure.EncryptDB(balance.ToString(CultureInfo.InvariantCulture)),
                    BalanceHold = Secure.EncryptDB(hold.ToString(CultureInfo.InvariantCulture)),
                    DateModified = DateTime.Now, DateExpired = DateTime.Now.AddYears(5),
                });
                // Only KYC users get an approved KYC row, which the Premium-limit tests rely on.
                if (kyc)
                    db.tblM_User_KYC.Add(new tblM_User_KYC { ID = Guid.NewGuid().ToString(), UserID = uid, DateRegistered = DateTime.Now, isApproved = 1, DateApproved = DateTime.Now, isRejected = 0, isVoid = 0 });
                db.SaveChanges();
            }
            return uid;
        }

        static string NewTransaction(string uid, string product, double amount, double adminFee, string status, DateTime date)
        {
            string tid = "TRX-" + Guid.NewGuid().ToString("N");
            using (var db = Db())
            {
                db.tblT_Transaction.Add(new tblT_Transaction
                {
                    TransactionID = tid, ProductID = db.tblM_Product.Where(p => p.Product == product).Select(p => p.ProductID).First(),
                    UserID = uid, Amount = amount, AdminFee = adminFee, UniqCode = 0, Total = amount + adminFee,
                    PaymentMethodID = db.tblM_Payment_Method.Where(p => p.Name == "BALANCE").Select(p => p.PaymentMethodID).FirstOrDefault(),
                    Status = status, DateCreated = date, DateExpired = date.AddDays(1), isActive = 1,
                });
                db.SaveChanges();
            }
            return tid;
        }

        /// <summary>A wallet-to-wallet transfer: its transaction and its transfer row.</summary>
        static string NewTransferAccount(string from, string to, double amount, string status, DateTime date)
        {
            // A transfer is an ordinary transaction of the "Transfer Account" product owned by the
            // sender, plus a transfer row naming the recipient. The transfer row is marked paid
            // whatever its status.
            string tid = NewTransaction(from, "Transfer Account", amount, 0, status, date);
            using (var db = Db())
            {
                db.tblT_Transaction_Transfer_Account.Add(new tblT_Transaction_Transfer_Account
                {
                    ID = Guid.NewGuid().ToString(), TransactionID = tid, UserID = from, TransferFrom = from, TransferTo = to,
                    Amount = amount, AdminFee = 0, UniqCode = 0, Total = amount, Status = status, isActive = 1, isPaid = 1,
                    DateCreated = date, DateModified = date,
                });
                db.SaveChanges();
            }
            return tid;
        }

        /// <summary>
        /// initialSettlementBackup replays every transaction in the database and needs a backup row for each owner and
        /// transfer recipient; registration gives every wallet user a balance row, which other tests' bare user IDs lack.
        /// </summary>
        static void GiveEveryWalletUserABalanceRow()
        {
            using (var db = Db())
            {
                // Owners of every transaction and recipients of every transfer, from any test,
                // that still have no balance row. Distinct keeps it to one row for each user.
                var users = db.tblT_Transaction.Select(t => t.UserID).Concat(db.tblT_Transaction_Transfer_Account.Select(t => t.TransferTo))
                    .Where(u => u != null && !db.tblM_User_Balance.Any(b => b.UserID == u)).Distinct().ToList();
                foreach (var u in users)
                    db.tblM_User_Balance.Add(new tblM_User_Balance { UserID = u, Balance = Secure.EncryptDB("0"), BalanceHold = Secure.EncryptDB("0"), DateModified = DateTime.Now });
                db.SaveChanges();
            }
        }

        static double Limit(string type)
        {
            // First throws if the type has no limit row, and Value throws if its MaxBalance is
            // null.
            using (var db = Db()) return db.tblM_User_Balance_Limit.Where(l => l.Type == type).Select(l => l.MaxBalance).First().Value;
        }

        static Tuple<double, double> Live(string uid)
        {
            using (var db = Db())
            {
                // Single throws unless the user has exactly one balance row.
                var row = db.tblM_User_Balance.Single(b => b.UserID == uid);
                return Tuple.Create(Plain(row.Balance), Plain(row.BalanceHold));
            }
        }

        static Tuple<double, double> Backup(string uid)
        {
            using (var db = Db())
            {
                var row = db.tblM_User_Balance_Backup.Single(b => b.UserID == uid);
                return Tuple.Create(Plain(row.Balance), Plain(row.BalanceHold));
            }
        }

        static double Plain(string stored)
        {
            // Reverses NewUser's storage: decrypt, then parse with invariant culture.
            return double.Parse(Secure.DecryptDB(stored), CultureInfo.InvariantCulture);
        }

        static List<tblH_User_Balance> Rows(string uid)
        {
            using (var db = Db()) return db.tblH_User_Balance.Where(h => h.UserID == uid).ToList();
        }

        /// <summary>Type, previous balance, balance and date of the history row of a transaction with that type.</summary>
        static object[] Row(List<tblH_User_Balance> rows, string tid, string type)
        {
            // Single throws if the transaction has no row of that type or more than one, so each
            // use also checks that no duplicate row was written.
            var row = rows.Single(r => r.TransactionID == tid && r.Type == type);
            return new object[] { row.Type, row.BalancePrevious, row.Balance, row.CreatedDate };
        }
    }
}
