-- 清单库 LN2017：专业、定额指引、清单目录与清单项、措施项目、计价模板与费率；数据为示例。
CREATE TABLE zylb (zybh TINYINT PRIMARY KEY, zylb TEXT, keys TEXT);
INSERT INTO zylb VALUES (0, '建筑工程', '0101;0104'), (1, '装饰装修工程', '0111;0112');

CREATE TABLE zydh (zydh TINYINT PRIMARY KEY, zymc TEXT, mrde TEXT, kxde TEXT);
INSERT INTO zydh VALUES (0, '2024定额指引', 'De24', 'De24;De16');

CREATE TABLE dedh (dedh TEXT, zybh TINYINT, zydh TINYINT);
INSERT INTO dedh VALUES ('De24', 0, 0), ('De24', 1, 0);

-- 清单目录：mllx 0 专业根，2 章，3 节，6 措施（指引列出措施项目）；have 表示节点下有清单项
CREATE TABLE qdml (ID INT PRIMARY KEY, parentID INT, zybh TINYINT, mllx TINYINT, mlmc TEXT, have BIT);
INSERT INTO qdml VALUES
 (1, 0, 0, 0, '建筑工程', 0),
 (2, 1, 0, 2, 'A.1 土石方工程', 0),
 (3, 2, 0, 3, 'A.1.1 土方工程', 1),
 (4, 1, 0, 2, 'A.4 砌筑工程', 0),
 (5, 4, 0, 3, 'A.4.1 砖砌体', 1),
 (6, 0, 1, 0, '装饰装修工程', 0),
 (7, 1, 0, 2, 'A.17 措施项目', 0),
 (8, 7, 0, 6, '通用措施项目', 0);

CREATE TABLE qdxm (ID INT PRIMARY KEY, mlid INT, qdbm TEXT COLLATE NOCASE, qdmc TEXT, qddw TEXT, gcnr TEXT, xmtz TEXT, jsgz TEXT);
INSERT INTO qdxm VALUES
 (1, 3, '010101001', '平整场地', 'm2', '1.土方挖填 2.场地找平 3.运输', '土壤类别;弃土运距;取土运距', '按设计图示尺寸以建筑物首层建筑面积计算'),
 (2, 3, '010101002', '挖一般土方', 'm3', '1.排地表水 2.土方开挖 3.基底钎探 4.运输', '土壤类别;挖土深度;弃土运距', '按设计图示尺寸以体积计算'),
 (3, 5, '010401001', '砖基础', 'm3', '1.砂浆制作、运输 2.砌砖 3.防潮层铺设 4.材料运输', '砖品种、规格、强度等级;基础类型;砂浆强度等级', '按设计图示尺寸以体积计算');

-- 定额指引：ckzm 为默认定额（dedh 表）中的子目编号
CREATE TABLE xmzy (qdid INT, zydh TINYINT, gkey INT, gprn INT, gcnr TEXT, ckzm TEXT);
INSERT INTO xmzy VALUES
 (2, 0, 1, 0, '土方开挖', ''),
 (2, 0, 2, 1, '人工挖土方', '1-1;1-2'),
 (2, 0, 3, 1, '机械挖土方', '1-3'),
 (3, 0, 4, 0, '砖基础', '4-1');

-- 措施项目：zybh -1 为各专业通用
CREATE TABLE csxm (ID INT PRIMARY KEY, ParentID INT, zybh SMALLINT, csbm TEXT COLLATE NOCASE, csmc TEXT, csdw TEXT, jscs BIT, ismr BIT);
INSERT INTO csxm VALUES
 (1, 0, -1, '', '通用措施项目', '', 0, 0),
 (2, 1, -1, '011707001', '安全文明施工', '项', 1, 1),
 (3, 1, -1, '011707002', '夜间施工', '项', 1, 0),
 (4, 0, 0, '', '建筑工程措施项目', '', 0, 0),
 (5, 4, 0, '011701001', '综合脚手架', 'm2', 0, 1);

CREATE TABLE CostCatalogue (ID SMALLINT PRIMARY KEY, ParentID SMALLINT, GroupLevel TEXT, Notes TEXT, Have BIT, TypeAlias TEXT, TypeFilter TEXT);
-- TypeFilter：选用整个模板时，各子目按此条件取用其中一种取费
INSERT INTO CostCatalogue VALUES
 (1, 0, '2017清单计价', '', 0, NULL, NULL),
 (2, 1, '建筑工程', '一般计税法', 1, '建筑工程', 'dedh=''De24'''),
 (3, 1, '装饰装修工程', '一般计税法', 1, '装饰装修工程', 'dedh=''De16''');

CREATE TABLE CostRule (ID INT PRIMARY KEY, ParentID INT, CatID INT, Sn SMALLINT, Name TEXT, Formula TEXT, Rate CURRENCY, FeeCode TEXT, Notes TEXT);
-- CatID 1 为清单计价模板（费用汇总，数字引用前面的行），2、3 为子目取费模板（按子目的人材机计费）
INSERT INTO CostRule VALUES
 (1, 0, 1, 1, '分部分项工程费', 'QDF', 100, '', ''),
 (2, 0, 1, 2, '措施项目费', 'CSF', 100, '', ''),
 (3, 0, 1, 3, '其他项目费', 'QTF', 100, '', ''),
 (4, 0, 1, 4, '规费', 'R', 18, 'GF', ''),
 (5, 0, 1, 5, '税金', '1+2+3+4', 9, 'SJ', ''),
 (6, 0, 1, 6, '工程造价', '1+2+3+4+5', 100, 'ZZJ', ''),
 (7, 0, 2, 1, '人工费', 'RGF', 100, 'RGF', ''),
 (8, 0, 2, 2, '材料费', 'CLF', 100, 'CLF', ''),
 (9, 0, 2, 3, '机械费', 'JXF', 100, 'JXF', ''),
 (10, 0, 2, 4, '管理费', 'RGF+JXF', 15, 'GLF', ''),
 (11, 0, 2, 5, '利润', 'RGF+JXF', 10, 'LR', ''),
 (17, 0, 2, 6, '综合单价', '1+2+3+4+5', 100, 'DJ', ''),
 (18, 0, 2, 7, '合价', '6*DORLETOR', 100, 'HJ', ''),
 (12, 0, 3, 1, '人工费', 'RGF', 100, 'RGF', ''),
 (13, 0, 3, 2, '材料费', 'CLF', 100, 'CLF', ''),
 (14, 0, 3, 3, '机械费', 'JXF', 100, 'JXF', ''),
 (15, 0, 3, 4, '管理费', 'RGF', 20, 'GLF', ''),
 (16, 0, 3, 5, '利润', 'RGF', 12, 'LR', ''),
 (19, 0, 3, 6, '综合单价', '1+2+3+4+5', 100, 'DJ', ''),
 (20, 0, 3, 7, '合价', '6*DORLETOR', 100, 'HJ', '');

CREATE TABLE Rate (ID INT PRIMARY KEY, CatID INT, Zybh SMALLINT, Csbm TEXT COLLATE NOCASE, Name TEXT, Formula TEXT, Rate CURRENCY, Notes TEXT, csxm BIT);
INSERT INTO Rate VALUES
 (1, 1, -1, '011707001', '安全文明施工费', 'RGF+JXF', 16.5, '', 1),
 (2, 2, 0, '011707002', '夜间施工增加费', 'RGF', 1.5, '', 1),
 (3, 2, 0, '011701001', '综合脚手架', 'RGF', 6, '', 0);

CREATE TABLE CostTranslation (CostModule TEXT, ModID SMALLINT, CatID INT);
-- 套价文件的取费（模板文件、编号）对应的清单计价模板：导入时取其下各子目取费模板
INSERT INTO CostTranslation VALUES ('建筑工程2016', 2, 1), ('建筑工程2024', 2, 1);

CREATE TABLE Qdbm_CostType (Qdbm_Head TEXT, TypeAlias TEXT);
-- 清单编码前缀对应的费用类型（子目取费模板的 TypeAlias）
INSERT INTO Qdbm_CostType VALUES ('0101', '建筑工程'), ('0104', '建筑工程'), ('0111', '装饰装修工程'), ('0112', '装饰装修工程');
