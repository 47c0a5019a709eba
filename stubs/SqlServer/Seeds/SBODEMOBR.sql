-- Seed of the SQL Server stand-in: the SAP company database (users and company info).
CREATE TABLE OUSR (USER_CODE nvarchar(25), U_NAME nvarchar(155), SUPERUSER char(1));
INSERT INTO OUSR (USER_CODE, U_NAME, SUPERUSER) VALUES ('manager', 'Manager', 'Y');
INSERT INTO OUSR (USER_CODE, U_NAME, SUPERUSER) VALUES ('vendas', 'Vendas', 'N');
CREATE TABLE CINF (Version int);
INSERT INTO CINF (Version) VALUES (1000190);
