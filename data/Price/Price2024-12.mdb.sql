-- 2024年第四季度材料市场价格（含税）；数据为示例。
CREATE TABLE clmlb (ID INT PRIMARY KEY, parent INT, flmc TEXT, isnd BIT);
INSERT INTO clmlb VALUES (1, 0, '建筑材料', 1), (2, 1, '水泥', 0), (3, 1, '砂石', 0), (4, 1, '砖瓦', 0);

CREATE TABLE scjgb (ID INT PRIMARY KEY, mlid INT, clmc TEXT COLLATE NOCASE, cldw TEXT, scjg CURRENCY, flsy TEXT COLLATE NOCASE);
INSERT INTO scjgb VALUES
 (1, 2, '水泥 32.5', 't', 430, ''),
 (2, 2, '水泥 42.5', 't', 480, ''),
 (3, 3, '中砂', 'm3', 98, '砂'),
 (4, 3, '碎石 20mm', 'm3', 105, ''),
 (5, 4, '标准砖 240×115×53', '千块', 390, '');

CREATE TABLE flsyb (clbh TEXT COLLATE NOCASE, flsy TEXT);
INSERT INTO flsyb VALUES ('1002', '砂');

CREATE TABLE Word (word TEXT);
INSERT INTO Word VALUES ('水泥'), ('砂'), ('砖');
