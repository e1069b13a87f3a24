-- Seed rows for marketing, information, tracker and KYC: five active promo banners and
-- products and one inactive each, one announcement with an unshown flag for the seed user, a
-- tracked link, and the KYC document options.

INSERT INTO tblM_User (UserID, CountryID, Name, Phone, Email, isActive, isVerified, isBanned, DateJoin) VALUES
  ('USR-MKT-1', 103, 'Marketing Seed', '81200000001', 'marketing.seed@example.com', 1, 1, 0, '2024-01-01 00:00:00');

INSERT INTO tblT_Promo_Banner (ID, Header, Text, BannerURL, Position, isActive, DateCreated) VALUES
  ('PB-1', 'Banner 1', 'Text 1', 'https://img.example.com/pb1.png', 1, 1, '2024-01-01 00:00:00'),
  ('PB-2', 'Banner 2', 'Text 2', 'https://img.example.com/pb2.png', 2, 1, '2024-01-01 00:00:00'),
  ('PB-3', 'Banner 3', 'Text 3', 'https://img.example.com/pb3.png', 3, 1, '2024-01-01 00:00:00'),
  ('PB-4', 'Banner 4', 'Text 4', 'https://img.example.com/pb4.png', 4, 1, '2024-01-01 00:00:00'),
  ('PB-5', 'Banner 5', 'Text 5', 'https://img.example.com/pb5.png', 5, 1, '2024-01-01 00:00:00'),
  ('PB-6', 'Banner 6', 'Text 6', 'https://img.example.com/pb6.png', 6, 0, '2024-01-01 00:00:00');

INSERT INTO tblM_Promo_Product_Type (ID, Type) VALUES ('PPT-1', 'Pulsa');

INSERT INTO tblT_Promo_Product (ID, TypeID, Header, Text, BannerURL, Position, isActive, DateCreated) VALUES
  ('PP-1', 'PPT-1', 'Promo 1', 'Text 1', 'https://img.example.com/pp1.png', 1, 1, '2024-01-01 00:00:00'),
  ('PP-2', 'PPT-1', 'Promo 2', 'Text 2', 'https://img.example.com/pp2.png', 2, 1, '2024-01-01 00:00:00'),
  ('PP-3', 'PPT-1', 'Promo 3', 'Text 3', 'https://img.example.com/pp3.png', 3, 1, '2024-01-01 00:00:00'),
  ('PP-4', 'PPT-1', 'Promo 4', 'Text 4', 'https://img.example.com/pp4.png', 4, 1, '2024-01-01 00:00:00'),
  ('PP-5', 'PPT-1', 'Promo 5', 'Text 5', 'https://img.example.com/pp5.png', 5, 1, '2024-01-01 00:00:00'),
  ('PP-6', 'PPT-1', 'Promo 6', 'Text 6', 'https://img.example.com/pp6.png', 6, 0, '2024-01-01 00:00:00');

INSERT INTO tblT_Information (ID, Header, Text, isActive, DateCreated) VALUES
  ('INF-1', 'Maintenance', 'Service maintenance tonight', 1, '2024-01-01 00:00:00');

INSERT INTO tblT_Information_Flag (ID, InformationID, UserID, DateCreated, isShown, isRead) VALUES
  ('INF-1-USR-MKT-1', 'INF-1', 'USR-MKT-1', '2024-01-01 00:00:00', 0, 0);

INSERT INTO tblT_Tracker_URL (ID, Name, Token, URL, Count, DateCreated, isActive) VALUES
  ('TRK-1', 'Promo link', 'promo-token', 'https://www.example.com/promo', 0, '2024-01-01 00:00:00', 1);

INSERT INTO tblM_User_KYC_Option (KYCID, Value, DateCreated, isActive) VALUES
  (1, 'KTP', '2024-01-01 00:00:00', 1),
  (2, 'Passport', '2024-01-01 00:00:00', 1),
  (3, 'Driving licence', '2024-01-01 00:00:00', 0)
ON CONFLICT DO NOTHING;
