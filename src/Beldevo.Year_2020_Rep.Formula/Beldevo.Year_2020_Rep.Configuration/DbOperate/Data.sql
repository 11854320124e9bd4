-- 报表数据：映射的每张报表一张表，每个填报单位一行，每个映射列一列
CREATE TABLE j1 (lsgxdm TEXT, dqdm TEXT, j1_c11 NUMERIC, j1_c12 NUMERIC, j1_c21 NUMERIC, j1_c22 NUMERIC);
CREATE TABLE j2 (lsgxdm TEXT, dqdm TEXT, j2_c11 NUMERIC, j2_c12 NUMERIC, j2_c21 NUMERIC, j2_c22 NUMERIC);
