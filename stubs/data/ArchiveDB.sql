-- Stand-in for a second database of the gateway: archived tag values.
CREATE TABLE TagData (AccessID INTEGER PRIMARY KEY, TagName TEXT, Value REAL, QualityTime DATETIME);
WITH RECURSIVE n(i) AS (SELECT 1 UNION ALL SELECT i + 1 FROM n WHERE i < 25)
INSERT INTO TagData SELECT i, CASE i % 3 WHEN 0 THEN 'Plant.Boiler.Temperature' WHEN 1 THEN 'Plant.Boiler.Pressure' ELSE 'Plant.Conveyor.Speed' END,
  round(i * 1.5, 1), datetime('2026-12-01 00:00:00', '+' || i || ' minutes') FROM n;
CREATE TABLE Tags (TagName TEXT PRIMARY KEY, Unit TEXT);
INSERT INTO Tags VALUES ('Plant.Boiler.Temperature', 'degC'), ('Plant.Boiler.Pressure', 'bar'), ('Plant.Conveyor.Speed', 'pieces/h');
