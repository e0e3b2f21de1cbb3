-- Stand-in for the gateway's process database: actual alarms and their history.
CREATE TABLE AlarmStatus (ID INTEGER PRIMARY KEY, Time_ DATETIME, Message TEXT, Status TEXT, Priority INTEGER, Group_ TEXT, Deleted BOOLEAN,
  Comentar TEXT, AlarmSourceName TEXT, AlarmSourceID INTEGER, StatusInt INTEGER, Color_ INTEGER);
CREATE TABLE AlarmStatusHistory AS SELECT * FROM AlarmStatus WHERE 0;
INSERT INTO AlarmStatus VALUES
 (11, '2026-12-01 08:15:02', 'Boiler temperature high', 'ACTIVE', 1, 'Boiler', 0, '', 'Plant.Boiler.Temperature', 101, 1, 1),
 (12, '2026-12-01 08:20:45', 'Boiler pressure high', 'ACKNOWLEDGED', 1, 'Boiler', 0, 'operator: checked', 'Plant.Boiler.Pressure', 102, 2, 2),
 (13, '2026-12-01 09:02:10', 'Conveyor stopped', 'GONE', 2, 'Conveyor', 0, '', 'Plant.Conveyor.Speed', 201, 3, 3),
 (14, '2026-12-01 09:30:00', 'Conveyor jam sensor', 'ACTIVE', 2, 'Conveyor', 0, '', 'Plant.Conveyor.JamSensor', 202, 1, 4),
 (15, '2026-12-01 10:05:33', 'Burner flame lost', 'NOT ACTIVE', 1, 'Boiler', 0, '', 'Plant.Boiler.BurnerOn', 103, 0, 3);
INSERT INTO AlarmStatusHistory VALUES
 (1, '2026-11-30 22:10:00', 'Boiler temperature high', 'ACTIVE', 1, 'Boiler', 0, '', 'Plant.Boiler.Temperature', 101, 1, 1),
 (2, '2026-11-30 22:12:30', 'Boiler temperature high', 'ACKNOWLEDGED', 1, 'Boiler', 0, 'night shift', 'Plant.Boiler.Temperature', 101, 2, 2),
 (3, '2026-11-30 22:40:00', 'Boiler temperature high', 'GONE', 1, 'Boiler', 0, '', 'Plant.Boiler.Temperature', 101, 3, 3),
 (4, '2026-12-01 06:00:00', 'Tank level low', 'GONE', 3, 'Tanks', 0, '', 'Plant.Tank1.Level', 301, 3, 3);
