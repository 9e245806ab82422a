-- Lokale ZeWi-Datenbank: die Tabellen, in die ClassCyreriaLib importiert (Spalten aus
-- Class_Sql_TmpAdr, Class_Sql_TKnd und Class_Sql_TAft), TmpAdr.ID ist eine Identität.
CREATE TABLE TmpAdr (
    ID INTEGER PRIMARY KEY AUTOINCREMENT,
    AdrNrGes VARCHAR(50),
    Name VARCHAR(255),
    Vorname VARCHAR(255),
    Strasse VARCHAR(255)
);

CREATE TABLE TKnd (
    KndNr INTEGER PRIMARY KEY,
    KndNNm VARCHAR(255),
    KndVNm VARCHAR(255),
    KndStr VARCHAR(255),
    KndHsNr VARCHAR(20),
    KndPlz VARCHAR(20),
    KndOrt VARCHAR(255),
    KndTel1 VARCHAR(50),
    KndTel2 VARCHAR(50),
    KndFax VARCHAR(50),
    KndAnr VARCHAR(50),
    KndBAnr VARCHAR(255),
    KndBmk VARCHAR(255),
    KndZHd VARCHAR(255)
);

CREATE TABLE TAft (
    AftNr INTEGER PRIMARY KEY,
    AftDt DATETIME,
    AftKndNr INTEGER,
    AftBz VARCHAR(255),
    AftSm CURRENCY,
    AftAbg DATETIME,
    AftBmk VARCHAR(255),
    AftSSt VARCHAR(50),
    AftPro VARCHAR(50),
    AftStL VARCHAR(50)
);
