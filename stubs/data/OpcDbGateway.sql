-- Stand-in for the gateway's configuration database (an Access .mdb read through Jet): the databases it
-- knows and its root folder. The start script sets Root_Location to the stand-in gateway folder.
CREATE TABLE Databases (ID INTEGER PRIMARY KEY, Name TEXT NOT NULL, ProviderID INTEGER NOT NULL, ConnectionString TEXT, DataSource TEXT);
INSERT INTO Databases VALUES (1, 'ProcessDB', 0, 'Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|ProcessDB.sqlite;User ID=Admin;Password=;Persist Security Info=False', NULL);
INSERT INTO Databases VALUES (2, 'ArchiveDB', 0, 'Provider=Microsoft.Jet.OLEDB.4.0;Data Source=|DataDirectory|ArchiveDB.sqlite;Persist Security Info=False', NULL);
CREATE TABLE SyncControllerRoot (ID INTEGER PRIMARY KEY, Root_Location TEXT NOT NULL);
INSERT INTO SyncControllerRoot VALUES (1, 'C:\OpcDbGateway');
