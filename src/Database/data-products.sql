-- Seed rows for the PPOB products: products, pulsa/data operators and their number
-- prefixes (Kudo groups 101, 102, 201, 202 of the Kudo stand-in's catalogue), pulsa and electricity
-- product types, voucher types and providers (Kudo groups 801-803). Product rows themselves come
-- from the catalogue imports (setInitial*FromKUDO).

INSERT INTO tblM_Product (ProductID, Product, isActive) VALUES
  ('PRD-PULSA', 'Pulsa', 1),
  ('PRD-PAKETDATA', 'Paket Data', 1),
  ('PRD-ELECTRICITY', 'Electricity', 1),
  ('PRD-BPJS', 'BPJS', 1),
  ('PRD-WATER', 'Water', 1),
  ('PRD-VOUCHER', 'Voucher', 1)
ON CONFLICT DO NOTHING;

INSERT INTO tblM_Product_Pulsa_Type (ID, Type) VALUES
  ('PLT-PREPAID', 'prepaid'),
  ('PLT-POSTPAID', 'postpaid');

INSERT INTO tblM_Product_Electricity_Type (ID, ProductID, Type) VALUES
  ('ELT-PREPAID', 'PRD-ELECTRICITY', 'prepaid'),
  ('ELT-POSTPAID', 'PRD-ELECTRICITY', 'postpaid');

INSERT INTO tblM_Product_Pulsa_Operator (ID, GroupID, Operator, ImageURL, isActive, DateCreated) VALUES
  ('PLO-TSEL', '101', 'Telkomsel', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL', '102', 'XL', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00');

INSERT INTO tblM_Product_Pulsa_Operator_Prefix (ID, OperatorID, Prefix, ImageURL, isActive, DateCreated) VALUES
  ('PLO-TSEL-0811', 'PLO-TSEL', '0811', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0812', 'PLO-TSEL', '0812', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0813', 'PLO-TSEL', '0813', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0821', 'PLO-TSEL', '0821', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0822', 'PLO-TSEL', '0822', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0823', 'PLO-TSEL', '0823', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0851', 'PLO-TSEL', '0851', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0852', 'PLO-TSEL', '0852', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-TSEL-0853', 'PLO-TSEL', '0853', 'https://cdn.kudo.example/img/telkomsel.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL-0817', 'PLO-XL', '0817', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL-0818', 'PLO-XL', '0818', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL-0819', 'PLO-XL', '0819', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL-0859', 'PLO-XL', '0859', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL-0877', 'PLO-XL', '0877', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00'),
  ('PLO-XL-0878', 'PLO-XL', '0878', 'https://cdn.kudo.example/img/xl.png', 1, '2024-01-01 00:00:00');

INSERT INTO tblM_Product_PaketData_Operator (ID, GroupID, Operator, ImageURL, isActive, DateCreated) VALUES
  ('PDO-TSEL', '201', 'Telkomsel Data', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL', '202', 'XL Data', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00');

INSERT INTO tblM_Product_PaketData_Operator_Prefix (ID, OperatorID, Prefix, ImageURL, isActive, DateCreated) VALUES
  ('PDO-TSEL-0811', 'PDO-TSEL', '0811', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0812', 'PDO-TSEL', '0812', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0813', 'PDO-TSEL', '0813', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0821', 'PDO-TSEL', '0821', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0822', 'PDO-TSEL', '0822', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0823', 'PDO-TSEL', '0823', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0851', 'PDO-TSEL', '0851', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0852', 'PDO-TSEL', '0852', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-TSEL-0853', 'PDO-TSEL', '0853', 'https://cdn.kudo.example/img/telkomsel-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL-0817', 'PDO-XL', '0817', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL-0818', 'PDO-XL', '0818', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL-0819', 'PDO-XL', '0819', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL-0859', 'PDO-XL', '0859', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL-0877', 'PDO-XL', '0877', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00'),
  ('PDO-XL-0878', 'PDO-XL', '0878', 'https://cdn.kudo.example/img/xl-data.png', 1, '2024-01-01 00:00:00');

INSERT INTO tblM_Product_Voucher_Type (ID, Type) VALUES
  ('VOT-GAME', 'Game'),
  ('VOT-DIGITAL', 'Digital');

INSERT INTO tblM_Product_Voucher_Provider (ID, GroupID, TypeID, Provider, ImageURL, isActive, DateCreated) VALUES
  ('VOP-GPLAY', '801', 'VOT-DIGITAL', 'Google Play', 'https://cdn.kudo.example/img/google-play.png', 1, '2024-01-01 00:00:00'),
  ('VOP-STEAM', '802', 'VOT-GAME', 'Steam Wallet', 'https://cdn.kudo.example/img/steam.png', 1, '2024-01-01 00:00:00'),
  ('VOP-GARENA', '803', 'VOT-GAME', 'Garena Shells', 'https://cdn.kudo.example/img/garena.png', 1, '2024-01-01 00:00:00');
