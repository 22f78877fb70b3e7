CREATE TABLE Whiskeys
(
    Whiskey_Id INT NOT NULL PRIMARY KEY,
    Whiskey_Name VARCHAR(100) NOT NULL,
    Distillery_Name VARCHAR(100) NOT NULL
);
