ALTER TABLE Whiskeys ADD Price_Amount DECIMAL(8, 2) NULL;
