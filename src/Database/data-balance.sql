-- Seed rows for the balance services: the balance limits ("Normal" for users without an approved
-- KYC, "Premium" with one), the "Topup" product (the history rebuild adds only top-ups; "Transfer
-- Account", whose recipient it also credits, comes from data-transfers.sql), and two wallet users with
-- balances, held funds and transactions of each kind: Andi (Normal, a hold to release up to the limit)
-- and Sari (Premium, approved KYC). Balances are Secure.EncryptDB values under SECURE_DB_KEY of
-- src/App.config ("1750000", "400000", "9200000", "500000"); the password is EncryptDB("Balance#2024").
-- Shared master rows skip a row another seed file already has.

INSERT INTO tblM_User_Balance_Limit (Type, MaxBalance, MaxTransaction, MaxTransactionInTotal) VALUES
  ('Normal', 2000000, 20000000, 5),
  ('Premium', 10000000, 40000000, NULL)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product (ProductID, Product, isActive) VALUES
  ('PRD-TOPUP', 'Topup', 1)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_User (UserID, CountryID, Name, Phone, Email, Password, DateJoin, isActive, DateActivated, isVerified, DateVerified, isBanned) VALUES
  ('USR-BAL-ANDI', 103, 'Andi Wijaya', '6281200000101', 'andi.wijaya@example.com', 'SfY6y8JxrN33eaTdbip2A+EC2tEI91BBhmw02u4luLU=', '2024-05-20 08:00:00', 1, '2024-05-20 08:05:00', 1, '2024-05-20 08:05:00', 0),
  ('USR-BAL-SARI', 103, 'Sari Dewi', '6281200000102', 'sari.dewi@example.com', 'SfY6y8JxrN33eaTdbip2A+EC2tEI91BBhmw02u4luLU=', '2024-05-21 09:00:00', 1, '2024-05-21 09:04:00', 1, '2024-05-21 09:04:00', 0);

INSERT INTO tblM_User_Balance (UserID, Balance, BalanceHold, DateExpired, DateModified) VALUES
  ('USR-BAL-ANDI', 'ldcN7oVDP5AcpXrj8k0296lDhjrtOwFJbt4LIQICUQw=', 'tETrFz80GUe3l/kf+haNNEimmEZQ8JLTY7Hg8ncKmpE=', '2029-05-20 08:00:00', '2024-06-06 11:00:00'),
  ('USR-BAL-SARI', 'AFbbwhl7SREz0RO1o08VBjsn7mKziHqKf1sIz8vhec8=', 'mBngrThLgR9JphlZfmiN1hkvcfugR7hNL4BgEKlWga4=', '2029-05-21 09:00:00', '2024-06-05 16:00:00');

INSERT INTO tblM_User_KYC (ID, UserID, DateRegistered, DateModified, isApproved, ApprovedBy, DateApproved, isRejected, isVoid, Status) VALUES
  ('KYC-BAL-SARI', 'USR-BAL-SARI', '2024-05-22 10:00:00', '2024-05-23 14:00:00', 1, 'admin', '2024-05-23 14:00:00', 0, 0, 'approved');

INSERT INTO tblT_Transaction (TransactionID, ProductID, UserID, Amount, AdminFee, UniqCode, Total, Status, StatusMessage, DateCreated, DateExpired, isActive) VALUES
  ('TRX-BAL-0001', 'PRD-TOPUP', 'USR-BAL-ANDI', 2500000, 0, 0, 2500000, 'completed', NULL, '2024-06-01 09:00:00', '2024-06-02 09:00:00', 1),
  ('TRX-BAL-0002', 'PRD-PULSA', 'USR-BAL-ANDI', 50000, 1500, 0, 51500, 'completed', NULL, '2024-06-02 10:00:00', '2024-06-03 10:00:00', 1),
  ('TRX-BAL-0003', 'PRD-VOUCHER', 'USR-BAL-ANDI', 100000, 2000, 0, 102000, 'failed', 'provider refused', '2024-06-03 11:00:00', '2024-06-04 11:00:00', 1),
  ('TRX-BAL-0004', 'PRD-TRANSFER-ACCOUNT', 'USR-BAL-ANDI', 200000, 0, 0, 200000, 'completed', NULL, '2024-06-04 12:00:00', '2024-06-05 12:00:00', 1),
  ('TRX-BAL-0005', 'PRD-TOPUP', 'USR-BAL-ANDI', 300000, 0, 0, 300000, 'pending', NULL, '2024-06-05 13:00:00', '2024-06-06 13:00:00', 1),
  ('TRX-BAL-0006', 'PRD-PAKETDATA', 'USR-BAL-ANDI', 75000, 1500, 0, 76500, 'completed', NULL, '2024-06-06 11:00:00', '2024-06-07 11:00:00', 1),
  ('TRX-BAL-0101', 'PRD-TOPUP', 'USR-BAL-SARI', 9000000, 0, 0, 9000000, 'completed', NULL, '2024-06-01 08:00:00', '2024-06-02 08:00:00', 1),
  ('TRX-BAL-0102', 'PRD-ELECTRICITY', 'USR-BAL-SARI', 200000, 2500, 0, 202500, 'completed', NULL, '2024-06-02 15:00:00', '2024-06-03 15:00:00', 1),
  ('TRX-BAL-0103', 'PRD-BPJS', 'USR-BAL-SARI', 150000, 2500, 0, 152500, 'completed', NULL, '2024-06-03 15:00:00', '2024-06-04 15:00:00', 1),
  ('TRX-BAL-0104', 'PRD-WATER', 'USR-BAL-SARI', 85000, 2500, 0, 87500, 'rejected', 'bill already paid', '2024-06-05 16:00:00', '2024-06-06 16:00:00', 1);

INSERT INTO tblT_Transaction_Transfer_Account (ID, TransactionID, UserID, TransferFrom, TransferTo, Amount, AdminFee, UniqCode, Total, Notes, Status, isActive, isPaid, DateCreated, DateModified) VALUES
  ('TRA-BAL-0004', 'TRX-BAL-0004', 'USR-BAL-ANDI', 'USR-BAL-ANDI', 'USR-BAL-SARI', 200000, 0, 0, 200000, 'arisan Juni', 'completed', 1, 1, '2024-06-04 12:00:00', '2024-06-04 12:00:00');
