-- Seed of the SQL Server stand-in: SAP's common database, with the SLD address of the licence service.
CREATE TABLE SLIC (AccessUrl nvarchar(254));
INSERT INTO SLIC (AccessUrl) VALUES ('localhost:40000');
