-- Seed rows for the users: the countries offered at sign-up (Indonesia 103 and Malaysia 133
-- get their codes by SMS, others in the reply), the payment method the user's BNI virtual account is
-- filed under, and the app versions per OS. Shared master rows skip a row another seed file already has.

INSERT INTO tblM_Country (CountryID, CountryName, CallingCode) VALUES
  (103, 'Indonesia', '62'),
  (133, 'Malaysia', '60'),
  (199, 'Singapore', '65')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_User_Country (ID, CountryID, isActive, DateCreated, CreatedBy) VALUES
  ('UCO-ID', 103, 1, '2024-01-01 00:00:00', 'system'),
  ('UCO-MY', 133, 1, '2024-01-01 00:00:00', 'system'),
  ('UCO-SG', 199, 1, '2024-01-01 00:00:00', 'system')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Type (PaymentTypeID, Type, CountryIDAvailable, isActive) VALUES
  ('PTY-VA', 'Virtual Account', '103', 1)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Payment_Method (PaymentMethodID, PaymentTypeID, CountryID, Name, MaxTimeGiven, isActive, isHaveCurrencyExchange) VALUES
  ('PME-BNI-VA', 'PTY-VA', 103, 'BNI VIRTUAL ACCOUNT', 1440, 1, 0)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Version (ID, Version, OS, isTrial, isActive, DateCreated, CreatedBy) VALUES
  ('VER-ANDROID', '3.2.0', 'android', 0, 1, '2024-01-01 00:00:00', 'system'),
  ('VER-IOS', '3.2.0', 'ios', 0, 1, '2024-01-01 00:00:00', 'system');
