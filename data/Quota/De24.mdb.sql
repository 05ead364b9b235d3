-- 定额库 De24（2024建筑工程消耗量定额）：目录、子目、工料机含量、配合比；数据为示例。
CREATE TABLE Sxb (dedh TEXT, demc TEXT, delb TINYINT, xjws TINYINT, kzsl BIT, kzcd BIT, isss BIT, istd BIT, jxpc TEXT, jxjx TEXT, imag TINYINT);
INSERT INTO Sxb VALUES ('De24', '2024建筑工程消耗量定额', 1, 3, 0, 0, 0, 1, '', '', 1);

-- 目录：mllx 1 卷册，2 章，5 用户定额，6 工料机（chao 为材料标志）
CREATE TABLE deml (ID INT PRIMARY KEY, Parent INT, mllx TINYINT, mlmc TEXT, have BIT, chao TINYINT, mlsm MEMO);
INSERT INTO deml VALUES
 (1, 0, 1, '第一章 土石方工程', 0, 0, '本章包括人工土方、机械土方。土壤类别按一、二类土综合考虑。'),
 (2, 1, 2, '一、人工土方', 1, 0, NULL),
 (3, 1, 2, '二、机械土方', 1, 0, NULL),
 (6, 1, 2, '三、土方调整', 1, 0, NULL),
 (4, 0, 1, '第四章 砌筑工程', 0, 0, '本章砂浆按现场搅拌编制。'),
 (5, 4, 2, '一、砖基础', 1, 0, NULL),
 (8, 0, 5, '用户定额', 1, 0, NULL),
 (9, 0, 1, '工料机', 0, 0, NULL),
 (10, 9, 6, '人工', 1, 1, NULL),
 (11, 9, 6, '机械', 1, 2, NULL),
 (12, 9, 6, '材料', 1, 3, NULL);

CREATE TABLE dezy (zyid INT PRIMARY KEY, zynr MEMO);
INSERT INTO dezy VALUES (1, '挖土、装土、修整底边'), (2, '清理基槽、调制砂浆、砌砖'), (3, '挖掘机挖土、清底修边');

CREATE TABLE deb (ID INT PRIMARY KEY, mlid INT, debh TEXT COLLATE NOCASE, xmmc TEXT, dedw TEXT, bm TEXT, derg CURRENCY, decl CURRENCY, dejx CURRENCY, zhfy CURRENCY, gznr INT, xmzs INT, isys BIT, csxm BIT, tzxm BIT, zmlb TINYINT);
INSERT INTO deb VALUES
 (1, 2, '1-1', '人工挖土方 一、二类土', '100m3', '010101002', 3300, 0, 0, 0, 1, NULL, 0, 0, 0, 5),
 (2, 2, '1-2', '人工挖土方 三类土', '100m3', '010101002', 4950, 0, 0, 0, 1, NULL, 0, 0, 0, 5),
 (3, 3, '1-3', '挖掘机挖土方 斗容量1m3', '1000m3', '010101002', 550, 0, 3600, 0, 3, NULL, 0, 0, 0, 5),
 (4, 5, '4-1', '砖基础 M5水泥砂浆', '10m3', '010401001', 1320, 2466.93, 58.5, 0, 2, NULL, 0, 0, 0, NULL),
 (5, 6, '1-4', '人工挖湿土 人工费增加', '%', '', 0, 0, 0, 0, 1, NULL, 0, 0, 1, 5);

-- 工料机：clbz 1 人工，2 机械，3 材料，4 半成品
CREATE TABLE clb (clbh TEXT COLLATE NOCASE PRIMARY KEY, clmc TEXT, cldw TEXT, cljg CURRENCY, clbz TINYINT, iswz BIT, isrs BIT, rgf CURRENCY, clf CURRENCY, jxf CURRENCY);
INSERT INTO clb VALUES
 ('0001', '综合工日', '工日', 110, 1, 0, 1, 110, 0, 0),
 ('1001', '水泥 32.5', 'kg', 0.42, 3, 0, 0, 0, 0.42, 0),
 ('1002', '中砂', 'm3', 95, 3, 0, 0, 0, 95, 0),
 ('1003', '标准砖 240×115×53', '千块', 380, 3, 0, 0, 0, 380, 0),
 ('1004', '水', 'm3', 5, 3, 0, 0, 0, 5, 0),
 ('1005', '柴油', 'kg', 7.5, 3, 0, 0, 0, 7.5, 0),
 ('3001', '履带式单斗挖掘机 1m3', '台班', 1200, 2, 0, 0, 0, 0, 0),
 ('3002', '灰浆搅拌机 200L', '台班', 150, 2, 0, 0, 0, 0, 0),
 ('4001', '水泥砂浆 M5', 'm3', 200, 4, 0, 0, 0, 200, 0);

CREATE TABLE hlb (deid INT, clbh TEXT COLLATE NOCASE, jsjs TEXT, clyl DOUBLE, wjrx BIT, xh SMALLINT);
INSERT INTO hlb VALUES
 (1, '0001', '', 30, 0, 1),
 (2, '0001', '', 45, 0, 1),
 (3, '0001', '', 5, 0, 1), (3, '3001', '', 3, 0, 2),
 (4, '0001', '', 12, 0, 1), (4, '1003', '', 5.236, 0, 2), (4, '4001', '', 2.36, 0, 3), (4, '1004', '', 1.05, 0, 4), (4, '3002', '', 0.39, 0, 5),
 (5, '0001', '人工费', 18, 0, 1);

-- 配合比及机械台班组成
CREATE TABLE bcphl (bcph TEXT COLLATE NOCASE, clbh TEXT COLLATE NOCASE, clyl DOUBLE);
INSERT INTO bcphl VALUES
 ('4001', '1001', 220), ('4001', '1002', 1.02), ('4001', '1004', 0.3),
 ('3001', '0001', 2), ('3001', '1005', 60),
 ('3002', '0001', 1);

CREATE TABLE bcpb (clbh TEXT COLLATE NOCASE, tpbh TEXT, xgbh TEXT);
INSERT INTO bcpb VALUES ('1003', '', '1001,1002');

CREATE TABLE hsb (deid INT, bha TEXT COLLATE NOCASE, bhb TEXT COLLATE NOCASE, ylb DOUBLE);

CREATE TABLE Xmmcb (debh1 TEXT COLLATE NOCASE, debh2 TEXT COLLATE NOCASE, Ysf BIT, mc_l TEXT, mc_m CURRENCY, mc_r TEXT, rate CURRENCY);

-- 含未计价材料（clbz 5）的子目：输入时按“未计价项处理方式”计入、计入其它或忽略
INSERT INTO deb VALUES (7, 5, '4-3', '砖砌检查井', '座', '010401011', 330, 1208, 0, 0, 2, NULL, 0, 0, 0, NULL);
INSERT INTO clb VALUES ('5001', '铸铁井盖', '套', 0, 5, 0, 0, 0, 0, 0);
INSERT INTO hlb VALUES (7, '0001', '', 3, 0, 1), (7, '1003', '', 0.8, 0, 2), (7, '4001', '', 4.52, 0, 3), (7, '5001', '', 1, 0, 4);

-- 含未计价材料（wjrx）及综合费用（clbz 7）的子目，调整子目（tzxm：含量为所调整子目按 jsjs 取值的百分比）
INSERT INTO deml VALUES (14, 4, 2, '二、砌体加筋', 1, 0, NULL);
INSERT INTO deb VALUES
 (8, 14, '4-2', '砌体加筋 φ6.5', 't', '010515001', 1650, 0, 0, 297, NULL, NULL, 0, 0, 0, NULL),
 (9, 6, '1-5', '人工土方 深度超过1.5m 人工增加', '项', '', 0, 0, 0, 0, NULL, NULL, 0, 0, 1, NULL);
INSERT INTO clb VALUES ('1006', '钢筋 HPB300 φ6.5', 't', 0, 3, 0, 0, 0, 0, 0), ('9001', '综合费用', '元', 1, 7, 0, 0, 0, 0, 0);
INSERT INTO hlb VALUES (8, '0001', '', 15, 0, 1), (8, '1006', '', 1.02, 1, 2), (8, '9001', '', 297, 0, 3), (9, '0001', '人工费', 10, 0, 1);
