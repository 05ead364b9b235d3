-- 取费模板 建筑工程2024：取费目录及各目录的费用计算项；数据为示例。
CREATE TABLE Catalogue (ID INT PRIMARY KEY, ParentID INT, GroupLevel TEXT, have BIT, notes TEXT, TypeAlias TEXT, TypeFilter TEXT);
INSERT INTO Catalogue VALUES
 (1, 0, '一般计税法', 0, NULL, NULL, NULL),
 (2, 1, '一类工程', 1, '檐高30m以上', NULL, NULL),
 (3, 1, '二类工程', 1, '檐高30m以下', NULL, NULL);

CREATE TABLE CostModule (Id INT PRIMARY KEY, CatID INT, ParentID INT, Sn SMALLINT, Name TEXT, Formula TEXT, Rate CURRENCY, FeeCode TEXT, Notes TEXT, Precalc BIT, Print BIT);
INSERT INTO CostModule VALUES
 (1, 2, 0, 1, '直接费', 'A', 100, NULL, NULL, 0, 1),
 (2, 2, 1, 1, '其中：人工费', 'A1', 100, NULL, NULL, 0, 1),
 (3, 2, 0, 2, '管理费', 'A1', 28, 'GLF', NULL, 0, 1),
 (4, 2, 0, 3, '利润', 'A1', 22, 'LR', NULL, 0, 1),
 (5, 2, 0, 4, '税金', 'A+GLF+LR', 9, 'SJ', NULL, 0, 1),
 (6, 2, 0, 5, '工程造价', 'A+GLF+LR+SJ', 100, 'ZZJ', NULL, 0, 1),
 (7, 3, 0, 1, '直接费', 'A', 100, NULL, NULL, 0, 1),
 (8, 3, 0, 2, '管理费', 'A1', 23, 'GLF', NULL, 0, 1),
 (9, 3, 0, 3, '税金', 'A+GLF', 9, 'SJ', NULL, 0, 1),
 (10, 3, 0, 4, '工程造价', 'A+GLF+SJ', 100, 'ZZJ', NULL, 0, 1);
