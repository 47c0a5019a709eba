-- Seed of the SQL Server stand-in: SAP's SLD database, with its licence servers.
CREATE TABLE LicenseServers (Name nvarchar(254), Port int, AccessUrl nvarchar(254));
INSERT INTO LicenseServers (Name, Port, AccessUrl) VALUES ('sldserver', 40000, 'https://sldserver:40000/sld/sld0100.svc');
