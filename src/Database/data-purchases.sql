-- Seed rows for the purchases and transaction lists: the sort options of the lists, the
-- "BALANCE" payment method every purchase is filed under, the two products of the v1 PLN operations,
-- and two wallet users to try the purchases with: Rudi (Normal, no KYC, balance 500000) and Lina
-- (Premium, approved KYC, balance 3000000). Balances are Secure.EncryptDB values under SECURE_DB_KEY
-- of src/App.config ("0", "500000", "3000000"); the password is EncryptDB("Purchase#2024"), so the
-- app sends EncryptAPP("Purchase#2024") as PW inside Hash. Shared master rows skip a row another seed
-- file already has.

INSERT INTO tblM_Setting_Sort (ID, Value) VALUES
  ('SRT-NEWEST', 'newest'),
  ('SRT-OLDEST', 'oldest'),
  ('SRT-HIGHER', 'higheramount'),
  ('SRT-LOWER', 'loweramount')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Method (PaymentMethodID, PaymentTypeID, CountryID, Name, isActive, isHaveCurrencyExchange) VALUES
  ('PME-BALANCE', NULL, NULL, 'BALANCE', 1, 0)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product (ProductID, Product, isActive) VALUES
  ('PRD-PLN-POSTPAID', 'PLN Postpaid', 1),
  ('PRD-PLN-PREPAID', 'PLN Prepaid', 1)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_User (UserID, CountryID, Name, Phone, Email, Password, DateJoin, isActive, DateActivated, isVerified, DateVerified, isBanned) VALUES
  ('USR-PUR-RUDI', 103, 'Rudi Hartono', '6281200000201', 'rudi.hartono@example.com', 'LoVa12zy9Lyo8vbER/pgTBC2jtmmyz33AcL+IrtMOBM=', '2024-07-01 08:00:00', 1, '2024-07-01 08:05:00', 1, '2024-07-01 08:05:00', 0),
  ('USR-PUR-LINA', 103, 'Lina Marlina', '6281200000202', 'lina.marlina@example.com', 'LoVa12zy9Lyo8vbER/pgTBC2jtmmyz33AcL+IrtMOBM=', '2024-07-02 09:00:00', 1, '2024-07-02 09:04:00', 1, '2024-07-02 09:04:00', 0);

INSERT INTO tblM_User_Balance (UserID, Balance, BalanceHold, DateExpired, DateModified) VALUES
  ('USR-PUR-RUDI', 'mBngrThLgR9JphlZfmiN1hkvcfugR7hNL4BgEKlWga4=', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', '2029-07-01 08:00:00', '2024-07-01 08:05:00'),
  ('USR-PUR-LINA', 'Vl7S89hPu0qvvMSl4eTqRHj8LKrain/BeONlc2LF6hY=', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', '2029-07-02 09:00:00', '2024-07-02 09:04:00');

INSERT INTO tblM_User_KYC (ID, UserID, DateRegistered, DateModified, isApproved, ApprovedBy, DateApproved, isRejected, isVoid, Status) VALUES
  ('KYC-PUR-LINA', 'USR-PUR-LINA', '2024-07-03 10:00:00', '2024-07-04 14:00:00', 1, 'admin', '2024-07-04 14:00:00', 0, 0, 'approved');
