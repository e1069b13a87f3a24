-- Seed rows for the security and admin tools: the admins (tblM_Admin, named in the views'
-- CreatedBy/DeletedBy/UpdatedBy columns), and two wallet users to try ISecurity on from the running host:
-- Dewi (password "dewi-rahasia", stored as EncryptDB) with two devices, the newer one's advertiser id
-- "aid-dewi-new" being the one validateAID accepts, and a verified login from a real phone; and Emu
-- (password "emu-rahasia") whose verified login came from an Android emulator, so checkFraudLogin bans
-- him. The devices' DeviceIDs are their push tokens (testPushNotif reaches the active ones). Balances are
-- EncryptDB("25000") and EncryptDB("0").

INSERT INTO tblM_Admin (ID, Name) VALUES
  ('ADM-SUPER', 'Super Admin'),
  ('ADM-SEC-1', 'Security Officer'),
  ('ADM-OPS-1', 'Operations Admin')
ON CONFLICT DO NOTHING;

INSERT INTO tblM_User (UserID, CountryID, Name, Phone, Email, Password, DateJoin, isActive, DateActivated, isVerified, DateVerified, isBanned) VALUES
  ('USR-SEC-DEWI', 103, 'Dewi Anggraini', '6281400000301', 'dewi.anggraini@example.com', 'eo967V33veKzgL9VD4xOtrzPmq9iXkCMeEEtGoD4lz0=', '2024-03-01 08:00:00', 1, '2024-03-01 08:04:00', 1, '2024-03-01 08:04:00', 0),
  ('USR-SEC-EMU', 103, 'Eko Mulyadi', '6281400000302', 'eko.mulyadi@example.com', '2Q7pmV1VMGxjElbVnsn/8R1Sw9VmByuav5Db3Ux5JlI=', '2024-03-02 10:00:00', 1, '2024-03-02 10:03:00', 1, '2024-03-02 10:03:00', 0);

INSERT INTO tblM_User_Balance (UserID, Balance, BalanceHold, DateExpired, DateModified) VALUES
  ('USR-SEC-DEWI', 'fAEK+Cct/3ncueZOsN9Ed+uAKOJL6RU+8n5CBeoWYqI=', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', '2029-03-01 08:00:00', '2024-03-01 08:04:00'),
  ('USR-SEC-EMU', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', 'rQehYaUjEDs87+eVA9xzL+5KhMajgxKHNir0Jml4HXQ=', '2029-03-02 10:00:00', '2024-03-02 10:03:00');

INSERT INTO tblM_User_Device (UserID, DeviceID, DeviceType, DeviceName, Manufacturer, Brand, Model, AdvertiserID, isActive, DateAdded, DateRemoved) VALUES
  ('USR-SEC-DEWI', 'push-token-dewi-old', 'Android', 'Galaxy A12', 'samsung', 'samsung', 'SM-A125F', 'aid-dewi-old', 0, '2024-03-01 08:04:00', '2024-09-15 19:00:00'),
  ('USR-SEC-DEWI', 'push-token-dewi-new', 'Android', 'Redmi Note 12', 'Xiaomi', 'Redmi', '23021RAA2Y', 'aid-dewi-new', 1, '2024-09-15 19:02:00', NULL),
  ('USR-SEC-EMU', 'push-token-emu', 'Android (Virtual Device)', 'Android SDK built for x86', 'Google', 'google', 'sdk_gphone_x86', 'aid-emu', 1, '2024-03-02 10:03:00', NULL);

INSERT INTO tblH_User_Login (ID, UserID, Code, DeviceType, DeviceName, Manufacturer, Brand, Model, AdvertiserID, isVerify, DateCreated, DateExpired) VALUES
  ('LOG-SEC-DEWI-1', 'USR-SEC-DEWI', '482913', 'Android', 'Redmi Note 12', 'Xiaomi', 'Redmi', '23021RAA2Y', 'aid-dewi-new', 1, '2024-09-15 19:00:00', '2024-09-15 19:15:00'),
  ('LOG-SEC-EMU-1', 'USR-SEC-EMU', '730155', 'Android (Virtual Device)', 'Android SDK built for x86', 'Google', 'google', 'sdk_gphone_x86', 'aid-emu', 1, '2024-09-20 21:10:00', '2024-09-20 21:25:00');
