-- 清单库 LN2008（2008清单规范）：套价文件（.gtb）导入时所用；专业、指引章节、清单项、措施项目、计价模板与费率；数据为示例。
CREATE TABLE zylb (zybh TINYINT PRIMARY KEY, zylb TEXT, keys TEXT);
INSERT INTO zylb VALUES (0, '建筑工程', '0101;0104'), (1, '装饰装修工程', '0111;0112');

-- 指引章节按序号取用：1 建筑工程，2 绿化工程，3 仿古复建
CREATE TABLE zydh (zydh TINYINT PRIMARY KEY, zymc TEXT, mrde TEXT, kxde TEXT);
INSERT INTO zydh VALUES (0, '通用指引', 'De16', 'De16'), (1, '建筑工程指引', 'De16', 'De16'), (2, '绿化工程指引', 'De16', 'De16'), (3, '仿古复建指引', 'De16', 'De16');

CREATE TABLE dedh (dedh TEXT, zybh TINYINT, zydh TINYINT);
INSERT INTO dedh VALUES ('De16', 0, 0), ('De16', 0, 1), ('De16', 0, 2), ('De16', 0, 3);

CREATE TABLE qdml (ID INT PRIMARY KEY, parentID INT, zybh TINYINT, mllx TINYINT, mlmc TEXT, have BIT);
INSERT INTO qdml VALUES (1, 0, 0, 0, '建筑工程', 0), (2, 1, 0, 2, 'A.1 土石方工程', 1), (3, 1, 0, 2, 'A.3 砌筑工程', 1), (4, 0, 1, 0, '装饰装修工程', 0);

CREATE TABLE qdxm (ID INT PRIMARY KEY, mlid INT, qdbm TEXT COLLATE NOCASE, qdmc TEXT, qddw TEXT, gcnr TEXT, xmtz TEXT, jsgz TEXT);
INSERT INTO qdxm VALUES
 (1, 2, '010101003', '挖基础土方', 'm3', '1.排地表水 2.土方开挖 3.运输', '土壤类别;挖土深度', '按设计图示尺寸以体积计算'),
 (2, 3, '010301001', '砖基础', 'm3', '1.砂浆制作、运输 2.砌砖 3.材料运输', '砖品种、规格;砂浆强度等级', '按设计图示尺寸以体积计算');

CREATE TABLE xmzy (qdid INT, zydh TINYINT, gkey INT, gprn INT, gcnr TEXT, ckzm TEXT);

CREATE TABLE csxm (ID INT PRIMARY KEY, ParentID INT, zybh SMALLINT, csbm TEXT COLLATE NOCASE, csmc TEXT, csdw TEXT, jscs BIT, ismr BIT);
INSERT INTO csxm VALUES (1, 0, -1, '', '通用措施项目', '', 0, 0), (2, 1, -1, '1.1', '安全文明施工', '项', 1, 1), (3, 1, -1, '1.2', '夜间施工', '项', 1, 0);

-- 根（2008清单计价）为费用汇总程序，其下为子目取费程序
CREATE TABLE CostCatalogue (ID SMALLINT PRIMARY KEY, ParentID SMALLINT, GroupLevel TEXT, Notes TEXT, Have BIT, TypeAlias TEXT, TypeFilter TEXT);
INSERT INTO CostCatalogue VALUES
 (1, 0, '2008清单计价', '', 0, NULL, NULL),
 (2, 1, '一类工程', '管理费20%，利润16%', 1, NULL, NULL),
 (3, 1, '二类工程', '管理费15%，利润10%', 1, NULL, NULL);

CREATE TABLE CostRule (ID INT PRIMARY KEY, ParentID INT, CatID INT, Sn SMALLINT, Name TEXT, Formula TEXT, Rate CURRENCY, FeeCode TEXT, Notes TEXT);
INSERT INTO CostRule VALUES
 (1, 0, 1, 1, '分部分项工程费', 'QDF', 100, '', ''),
 (2, 0, 1, 2, '措施项目费', 'CSF', 100, '', ''),
 (3, 0, 1, 3, '其他项目费', 'QTF', 100, '', ''),
 (4, 0, 1, 4, '规费', 'R', 18, 'GF', ''),
 (5, 0, 1, 5, '税金', '1+2+3+4', 3.41, 'SJ', ''),
 (6, 0, 1, 6, '工程造价', '1+2+3+4+5', 100, 'ZZJ', ''),
 (7, 0, 2, 1, '人工费', 'RGF', 100, 'RGF', ''),
 (8, 0, 2, 2, '材料费', 'CLF', 100, 'CLF', ''),
 (9, 0, 2, 3, '机械费', 'JXF', 100, 'JXF', ''),
 (10, 0, 2, 4, '管理费', 'RGF+JXF', 20, 'GLF', ''),
 (11, 0, 2, 5, '利润', 'RGF+JXF', 16, 'LR', ''),
 (12, 0, 2, 6, '综合单价', '1+2+3+4+5', 100, 'DJ', ''),
 (13, 0, 3, 1, '人工费', 'RGF', 100, 'RGF', ''),
 (14, 0, 3, 2, '材料费', 'CLF', 100, 'CLF', ''),
 (15, 0, 3, 3, '机械费', 'JXF', 100, 'JXF', ''),
 (16, 0, 3, 4, '管理费', 'RGF+JXF', 15, 'GLF', ''),
 (17, 0, 3, 5, '利润', 'RGF+JXF', 10, 'LR', ''),
 (18, 0, 3, 6, '综合单价', '1+2+3+4+5', 100, 'DJ', '');

CREATE TABLE Rate (ID INT PRIMARY KEY, CatID INT, Zybh SMALLINT, Csbm TEXT COLLATE NOCASE, Name TEXT, Formula TEXT, Rate CURRENCY, Notes TEXT, csxm BIT);
INSERT INTO Rate VALUES (1, 1, -1, '1.1', '安全文明施工费', 'RGF+JXF', 10, '', 1), (2, 1, -1, '1.2', '夜间施工增加费', 'RGF', 1.5, '', 1);

CREATE TABLE CostTranslation (CostModule TEXT, ModID SMALLINT, CatID INT);
