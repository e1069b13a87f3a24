-- Seed rows for transfers and withdrawals: the banks (Code = clearing code sent to BRI
-- for other-bank transfers, BankCode = the short code the app, MM and the BRI branch use, Param1 = the
-- Xendit bank code), the destination countries for bank transfers, the transfer categories, the
-- "Transfer" and "Withdraw" products with the admin fees of the three transfer products, and two wallet
-- users: Rina (approved KYC, own bank accounts approved and pending, beneficiaries at BRI, BCA and
-- Mandiri) and Joko (rejected KYC, so not eligible). The accounts are the ones the stand-ins know
-- (stubs/StandIns/data/bri.json, banks.json). Balances are Secure.EncryptDB values under SECURE_DB_KEY
-- of src/App.config ("5000000", "750000", "0"); the password is EncryptDB("Transfer#2024"). Shared master
-- rows skip a row another seed file already has.

INSERT INTO tblM_Bank (BankID, Code, BankCode, Param1, CountryID, Name, isRealtime, isActive, DateCreated, CreatedBy) VALUES
  (2, '002', 'bri', 'BRI', 103, 'Bank Rakyat Indonesia', 1, 1, '2024-01-01 00:00:00', 'system'),
  (8, '008', 'mandiri', 'MANDIRI', 103, 'Bank Mandiri', 1, 1, '2024-01-01 00:00:00', 'system'),
  (9, '009', 'bni', 'BNI', 103, 'Bank Negara Indonesia', 1, 1, '2024-01-01 00:00:00', 'system'),
  (14, '014', 'bca', 'BCA', 103, 'Bank Central Asia', 1, 1, '2024-01-01 00:00:00', 'system'),
  (11, '011', 'danamon', 'DANAMON', 103, 'Bank Danamon', 0, 0, '2024-01-01 00:00:00', 'system'),
  (27, '027', 'maybank', 'MAYBANK', 133, 'Maybank', 1, 1, '2024-01-01 00:00:00', 'system')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product_Transfer (ID, CountryID, isActive, DateCreated, CreatedBy) VALUES
  ('PTR-ID', 103, 1, '2024-01-01 00:00:00', 'system'),
  ('PTR-MY', 133, 1, '2024-01-01 00:00:00', 'system'),
  ('PTR-SG', 199, 0, '2024-01-01 00:00:00', 'system')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product_Transfer_Category (ID, Category, ImageURL, isActive, DateCreated) VALUES
  ('TCA-FAMILY', 'Keluarga', 'https://cdn.talberex.example/category/family.png', 1, '2024-01-01 00:00:00'),
  ('TCA-BUSINESS', 'Bisnis', 'https://cdn.talberex.example/category/business.png', 1, '2024-01-02 00:00:00'),
  ('TCA-EDUCATION', 'Pendidikan', 'https://cdn.talberex.example/category/education.png', 1, '2024-01-03 00:00:00'),
  ('TCA-OTHER', 'Lainnya', NULL, 0, '2024-01-04 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product (ProductID, Product, isActive) VALUES
  ('PRD-TRANSFER', 'Transfer', 1),
  ('PRD-WITHDRAW', 'Withdraw', 1),
  ('PRD-TRANSFER-ACCOUNT', 'Transfer Account', 1)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product_AdminFee (ProductID, AdminFee, PromoAdminFee, isPromo) VALUES
  ('PRD-TRANSFER', 6500, 2500, 0),
  ('PRD-WITHDRAW', 5000, 0, 0),
  ('PRD-TRANSFER-ACCOUNT', 1000, 0, 0)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_User (UserID, CountryID, Name, Phone, Email, Password, DateJoin, isActive, DateActivated, isVerified, DateVerified, isBanned) VALUES
  ('USR-TRF-RINA', 103, 'Rina Kurniawati', '6281300000201', 'rina.kurniawati@example.com', 'niKDUxkQQD/CsIHxgisG0cXP7vxASQQ2jiviw2iOaFU=', '2024-04-02 08:00:00', 1, '2024-04-02 08:03:00', 1, '2024-04-02 08:03:00', 0),
  ('USR-TRF-JOKO', 103, 'Joko Susilo', '6281300000202', 'joko.susilo@example.com', 'niKDUxkQQD/CsIHxgisG0cXP7vxASQQ2jiviw2iOaFU=', '2024-04-03 10:00:00', 1, '2024-04-03 10:02:00', 1, '2024-04-03 10:02:00', 0);

INSERT INTO tblM_User_Balance (UserID, Balance, BalanceHold, DateExpired, DateModified) VALUES
  ('USR-TRF-RINA', 'rWkA6chckpQv7n8qRJrmWti/WHWSpsaLiBj5EmZhoIc=', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', '2029-04-02 08:00:00', '2024-06-01 08:00:00'),
  ('USR-TRF-JOKO', 'yO096xv4vUMKFDZXGnFrLuy7KOv8J2hKRoCyXRP1pUY=', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', '2029-04-03 10:00:00', '2024-06-01 08:00:00');

INSERT INTO tblM_User_KYC (ID, UserID, KYCID, KYCValue, DateRegistered, DateModified, isApproved, ApprovedBy, DateApproved, isRejected, isVoid, Status) VALUES
  ('KYC-TRF-RINA', 'USR-TRF-RINA', 1, '3174055501900002', '2024-04-05 09:00:00', '2024-04-06 11:00:00', 1, 'admin', '2024-04-06 11:00:00', 0, 0, 'approved');

INSERT INTO tblM_User_KYC (ID, UserID, KYCID, KYCValue, DateRegistered, DateModified, isApproved, isRejected, RejectedBy, DateRejected, RejectReason, isVoid, Status) VALUES
  ('KYC-TRF-JOKO', 'USR-TRF-JOKO', 1, '3174061203880001', '2024-04-07 09:00:00', '2024-04-08 15:00:00', 0, 1, 'admin', '2024-04-08 15:00:00', 'photo unreadable', 0, 'rejected');

INSERT INTO tblM_User_Bank (UserBankID, UserID, CountryID, BankID, Account, isActive, isApproved, isRejected, CreatedDate) VALUES
  ('UBK-TRF-RINA-BCA', 'USR-TRF-RINA', 103, 14, '1234567890', 1, 1, 0, '2024-04-10 10:00:00'),
  ('UBK-TRF-RINA-MDR', 'USR-TRF-RINA', 103, 8, '1370098765432', 1, 0, 0, '2024-06-01 09:00:00'),
  ('UBK-TRF-RINA-MBB', 'USR-TRF-RINA', 133, 27, '114011223344', 1, 1, 0, '2024-05-01 09:00:00');

INSERT INTO tblM_User_Beneficiary (BeneficiaryID, UserID, CountryID, BankID, Account, Name, Alias, Address, Phone, Email, isActive, CreatedDate) VALUES
  ('BEN-TRF-RINA-BRI', 'USR-TRF-RINA', 103, 2, '020601000000002', 'BUDI SANTOSO', 'Budi', 'Jl. Melati 4, Bandung', '6281300000301', 'budi.santoso@example.com', 1, '2024-04-12 10:00:00'),
  ('BEN-TRF-RINA-BCA', 'USR-TRF-RINA', 103, 14, '8800112233', 'DEWI LESTARI', 'Dewi', 'Jl. Kenanga 9, Jakarta', '6281300000302', 'dewi.lestari@example.com', 1, '2024-04-13 10:00:00'),
  ('BEN-TRF-RINA-MDR', 'USR-TRF-RINA', 103, 8, '1370012345678', 'HENDRA GUNAWAN', 'Hendra', 'Jl. Cempaka 2, Surabaya', '6281300000303', 'hendra@example.com', 1, '2024-04-14 10:00:00'),
  ('BEN-TRF-RINA-OLD', 'USR-TRF-RINA', 103, 14, '8800998877', 'YOGI SAPUTRA', 'Yogi', 'Jl. Mawar 1, Depok', '6281300000304', 'yogi@example.com', 0, '2024-04-15 10:00:00');
