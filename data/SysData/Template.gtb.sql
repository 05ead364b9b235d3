-- 空的 .gtb（2008版格式）模板：BePro“另存为.gtb”复制本文件后写入工程目录、取费、分部、子目、工料机及汇总。
CREATE TABLE Info (gcid INT PRIMARY KEY, parent INT, xh INT, dwgc BIT, gcmc TEXT, gcbh TEXT, zybh TINYINT, wjlb TEXT, dedh TEXT,
 zrdw BIT, isss BIT, istd BIT, hlws TINYINT, zbmc TEXT, jzmj REAL, zbdw TEXT, bzrq DATETIME, zjqz BIT, qtmc TEXT, iszd BIT, zdbt TEXT,
 dyrq BIT, dyrj BIT, dyb5 BIT, jsdw TEXT, sgqy TEXT, bzdw TEXT, bzje CURRENCY, shdw TEXT, shje CURRENCY, sddw TEXT, sdje CURRENCY,
 gcxz TEXT, zjly TEXT, glms TEXT, beiz TEXT, bzrn TEXT DEFAULT '', bzzh TEXT DEFAULT '', shrn TEXT DEFAULT '', shrq DATETIME DEFAULT CURRENT_TIMESTAMP);

CREATE TABLE Data (id INT PRIMARY KEY, gcid INT, dedh TEXT, typefilter CHAR(100), qfwj TEXT, qfid INT, qfms TEXT,
 a CURRENCY, a1 CURRENCY, a2 CURRENCY, a3 CURRENCY, b CURRENCY, c CURRENCY, c1 CURRENCY, c2 CURRENCY, c3 CURRENCY, cc CURRENCY,
 qtf CURRENCY, sbf CURRENCY, glf CURRENCY, lr CURRENCY, csf CURRENCY, gf CURRENCY, sj CURRENCY, zzj CURRENCY, zzjd TEXT, jjzb CURRENCY);

CREATE TABLE Cost (id INT PRIMARY KEY, parentid INT, daid INT, gcid INT, sn TINYINT, name TEXT, formula TEXT, rate REAL, fee CURRENCY,
 feecode TEXT, notes TEXT, expd BIT, print BIT DEFAULT 1);

CREATE TABLE Separate (fbid INT PRIMARY KEY, gcid INT, hzfx TEXT, xh SMALLINT, mc TEXT, hj CURRENCY, hrgf CURRENCY, hclf CURRENCY,
 hjxf CURRENCY, bz TEXT);

CREATE TABLE Quota (zmid INT PRIMARY KEY, fbid INT, gcid INT, xh SMALLINT, dedh TEXT, debh TEXT, bm TEXT, mc TEXT, dw TEXT,
 dorletor DOUBLE, dj CURRENCY, drgf CURRENCY, dclf CURRENCY, djxf CURRENCY, hj CURRENCY, hrgf CURRENCY, hclf CURRENCY, hjxf CURRENCY,
 bz TEXT, rgfc CURRENCY, clfc CURRENCY, jxfc CURRENCY, rgxs REAL, clxs REAL, jxxs REAL, zmlb TINYINT, csxm BIT, tzxm BIT, tzxx TEXT,
 deid INT, mlid INT, chao TINYINT, xjws TINYINT, ylgs MEMO);

CREATE TABLE Detail (dtid INT PRIMARY KEY, zmid INT, gcid INT, clbh TEXT, clmc TEXT, cldw TEXT, cljg CURRENCY, scjg CURRENCY,
 jsjs TEXT, clyl DOUBLE, clbz TINYINT, isrs BIT, iszc BIT, iswz BIT, rgf CURRENCY, clf CURRENCY, jxf CURRENCY, tpbh TEXT, bz TEXT);

CREATE TABLE Resolve (rsid INT PRIMARY KEY, dtid INT, zmid INT, gcid INT, clbh TEXT, clmc TEXT, cldw TEXT, cljg CURRENCY,
 scjg CURRENCY, clyl DOUBLE, clbz TINYINT, iszc BIT, iswz BIT, bz TEXT);

CREATE TABLE Combine (cbid INTEGER PRIMARY KEY, gcid INT, clbh TEXT, clmc TEXT, cldw TEXT, clyl DOUBLE, cljg CURRENCY, scjg CURRENCY,
 cc CURRENCY, clbz TINYINT, iszc BIT, isqd BIT, iswz BIT, isdy BIT, isjg BIT, bz TEXT, blog TEXT, yssj CURRENCY DEFAULT 0);

CREATE TABLE Other (qtid INTEGER PRIMARY KEY, gcid INT, xh SMALLINT, clbh TEXT, clmc TEXT, cldw TEXT, cljg CURRENCY, clyl DOUBLE, hjje CURRENCY, zmid INT,
 ylyz DOUBLE, bz TEXT);

CREATE TABLE Sbb (sbid INTEGER PRIMARY KEY, gcid INT, xh SMALLINT, clmc TEXT, cldw TEXT, cljg CURRENCY, clyl DOUBLE, hjje CURRENCY, bz TEXT);
