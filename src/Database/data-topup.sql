-- Seed rows for top-up: the countries a top-up comes from (Malaysia and Indonesia
-- offered, Singapore not; Singapore has no remittance), the payment providers, the payment types by
-- country (Virtual Account of data-users.sql for Indonesia, Bank Transfer there too; Remittance
-- Company, Talberex Mitra, Gold Exchange and Cash Deposit Machine from Malaysia; an inactive one),
-- their payment methods (bank transfer and gold/cash-deposit methods carry the company account in
-- Param1/Param2), the how-to-pay instructions of the bank transfer, the remittances MYR -> IDR
-- (with currency exchange; also the gold credit: ID_COUNTRY_GOLD_CREDIT 133 -> ID_COUNTRY_INDONESIA 103
-- of src/App.config) and IDR -> IDR (without), their rates and fees, remittance companies with branches,
-- agents, the gold exchange of Indonesia with its price and fee, and the crypto exchange (cash deposit
-- machine) with its rate and fee. This file loads before data-users.sql: the three countries are given
-- in full here with the names and calling codes that file has. Shared master rows skip a row another
-- seed file already has.

INSERT INTO tblM_Country (CountryID, CountryName, LongCountryName, CallingCode, Currency, CurrencyCode, FlagSmallURL, FlagMediumURL, FlagLargeURL) VALUES
  (103, 'Indonesia', 'Republic of Indonesia', '62', 'Rupiah', 'IDR', 'https://cdn.talberex.example/flag/id-s.png', 'https://cdn.talberex.example/flag/id-m.png', 'https://cdn.talberex.example/flag/id-l.png'),
  (133, 'Malaysia', 'Malaysia', '60', 'Ringgit', 'MYR', 'https://cdn.talberex.example/flag/my-s.png', 'https://cdn.talberex.example/flag/my-m.png', 'https://cdn.talberex.example/flag/my-l.png'),
  (199, 'Singapore', 'Republic of Singapore', '65', 'Singapore Dollar', 'SGD', 'https://cdn.talberex.example/flag/sg-s.png', 'https://cdn.talberex.example/flag/sg-m.png', 'https://cdn.talberex.example/flag/sg-l.png')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product_Topup (ID, CountryID, isActive, DateCreated, CreatedBy) VALUES
  ('PTU-MY', 133, 1, '2024-01-01 00:00:00', 'system'),
  ('PTU-ID', 103, 1, '2024-01-01 00:00:00', 'system'),
  ('PTU-SG', 199, 0, '2024-01-01 00:00:00', 'system')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Provider (PaymentProviderID, Provider) VALUES
  ('PPR-BNI', 'BNI'),
  ('PPR-BCA', 'BCA'),
  ('PPR-MERCHANTRADE', 'Merchantrade'),
  ('PPR-TALBEREX', 'Talberex'),
  ('PPR-MAYBANK', 'Maybank')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Type (PaymentTypeID, Type, CountryIDAvailable, isActive) VALUES
  ('PTY-BANK', 'Bank Transfer', '103', 1),
  ('PTY-REMIT', 'Remittance Company', '133', 1),
  ('PTY-MITRA', 'Talberex Mitra', '133', 1),
  ('PTY-GOLD', 'Gold Exchange', '133', 1),
  ('PTY-CDM', 'Cash Deposit Machine', '133', 1),
  ('PTY-CHEQUE', 'Cheque', '103,133', 0)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Method (PaymentMethodID, PaymentTypeID, CountryID, Name, MaxTimeGiven, isActive, isHaveCurrencyExchange, Param1, Param2, PaymentProviderID, isAvailable, DateCreated) VALUES
  ('PME-BCA-TRANSFER', 'PTY-BANK', 103, 'BCA TRANSFER', 24, 1, 0, '8730123456', 'PT Talberex Indonesia', 'PPR-BCA', 1, '2024-01-01 00:00:00'),
  ('PME-BNI-TRANSFER', 'PTY-BANK', 103, 'BNI TRANSFER', 24, 0, 0, '0123456789', 'PT Talberex Indonesia', 'PPR-BNI', 0, '2024-01-01 00:00:00'),
  ('PME-REMIT-CO', 'PTY-REMIT', 133, 'REMITTANCE COMPANY', 48, 1, 1, NULL, NULL, 'PPR-MERCHANTRADE', 1, '2024-01-01 00:00:00'),
  ('PME-MITRA', 'PTY-MITRA', 133, 'TALBEREX MITRA', 24, 1, 1, NULL, NULL, 'PPR-TALBEREX', 1, '2024-01-01 00:00:00'),
  ('PME-GOLD', 'PTY-GOLD', 133, 'GOLD EXCHANGE', 24, 1, 1, 'GLD-0012345', 'Talberex Gold Custody', 'PPR-TALBEREX', 1, '2024-01-01 00:00:00'),
  ('PME-CDM', 'PTY-CDM', 133, 'CASH DEPOSIT MACHINE', 6, 1, 1, '514012345678', 'Talberex Sdn Bhd', 'PPR-MAYBANK', 1, '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Method_Instruction_Header (HeaderID, PaymentMethodID) VALUES
  (901, 'PME-BCA-TRANSFER'),
  (902, 'PME-BCA-TRANSFER')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Method_Instruction_Text (ID, HeaderID) VALUES
  (9011, 901),
  (9012, 901),
  (9021, 902)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Remittance (ID, FromCountryID, FromCountryIDCurrency, ToCountryID, ToCountryIDCurrency, isHaveCurrencyExchange, isActive, DateCreated, CreatedBy) VALUES
  ('REM-MY-ID', 133, 'MYR', 103, 'IDR', 1, 1, '2024-01-01 00:00:00', 'system'),
  ('REM-ID-ID', 103, 'IDR', 103, 'IDR', 0, 1, '2024-01-01 00:00:00', 'system')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Remittance_Rate (RateID, RemittanceID, Rate, RateCurrency, Name, Margin, MarginCurrency, isActive, DateCreated, DateUpdated) VALUES
  ('RRA-MY-ID', 'REM-MY-ID', 3450, 'IDR', 'MYR to IDR', 25, 'IDR', 1, '2024-01-01 00:00:00', '2024-06-01 09:00:00'),
  ('RRA-ID-ID', 'REM-ID-ID', 1, 'IDR', 'IDR to IDR', 0, 'IDR', 1, '2024-01-01 00:00:00', '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Remittance_Fee (RateFeeID, RemittanceID, Fee, FeeCurrency, Name, isActive, DateCreated) VALUES
  ('RFE-MY-ID', 'REM-MY-ID', 5, 'MYR', 'Remittance fee MYR', 1, '2024-01-01 00:00:00'),
  ('RFE-ID-ID', 'REM-ID-ID', 1500, 'IDR', 'Top-up fee IDR', 1, '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Remittance_Company (ID, PaymentMethodID, CountryID, isActive) VALUES
  ('RCO-MERCHANTRADE', 'PME-REMIT-CO', 133, 1),
  ('RCO-TUNETALK', 'PME-REMIT-CO', 133, 1),
  ('RCO-CLOSED', 'PME-REMIT-CO', 133, 0)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Remittance_Company_Branch (ID, CompanyID) VALUES
  ('RCB-MERCHANTRADE-KL', 'RCO-MERCHANTRADE'),
  ('RCB-MERCHANTRADE-JB', 'RCO-MERCHANTRADE'),
  ('RCB-TUNETALK-PG', 'RCO-TUNETALK')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Remittance_Agent (ID, CountryID, isActive) VALUES
  ('RAG-MY-KL', 133, 1),
  ('RAG-MY-PENANG', 133, 1),
  ('RAG-MY-CLOSED', 133, 0),
  ('RAG-ID-JAKARTA', 103, 1)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Gold_Exchange (ID, CountryID) VALUES
  ('GEX-ID', 103)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Gold_Exchange_Price (ID, GoldExchangeID, BuyPrice, SellPrice, DateUpdated, Name, SellPriceCurrency, BuyPriceCurrency, isActive, DateCreated) VALUES
  ('GEP-ID', 'GEX-ID', 1050000, 1000000, '2024-06-01 09:00:00', 'Gold per gram', 'IDR', 'IDR', 1, '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Gold_Exchange_Fee (ID, GoldExchangeID, Fee, FeeCurrency, Name, isActive, DateCreated) VALUES
  ('GEF-ID', 'GEX-ID', 10, 'MYR', 'Gold exchange fee', 1, '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Crypto_Exchange (ID, Name, Description, ImageURL, FromCurrency, ToCurrency) VALUES
  ('CEX-CDM', 'Talberex CDM', 'Cash deposit machine, converted through the crypto exchange', 'https://cdn.talberex.example/cdm.png', 'MYR', 'IDR')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Crypto_Exchange_Rate (ID, CryptoExchangeID, Rate, RateCurrency, DateUpdated, Name, isActive, DateCreated) VALUES
  ('CER-CDM', 'CEX-CDM', 3400, 'IDR', '2024-06-01 09:00:00', 'MYR to IDR', 1, '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Crypto_Exchange_Fee (ID, CryptoExchangeID, Fee, FeeCurrency, Name, isActive, DateCreated) VALUES
  ('CEF-CDM', 'CEX-CDM', 10, 'MYR', 'Cash deposit fee', 1, '2024-01-01 00:00:00')
ON CONFLICT DO NOTHING;
