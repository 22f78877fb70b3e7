INSERT INTO Whiskeys (Whiskey_Id, Whiskey_Name, Distillery_Name) VALUES (1, 'Lagavulin 16', 'Lagavulin');
INSERT INTO Whiskeys (Whiskey_Id, Whiskey_Name, Distillery_Name) VALUES (2, 'Talisker 10', 'Talisker');
INSERT INTO Whiskeys (Whiskey_Id, Whiskey_Name, Distillery_Name) VALUES (3, 'Highland Park 12', 'Highland Park');
