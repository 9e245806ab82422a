-- Quelltabellen des SQL-Server-Stand-ins (Schema dbo): die Spalten, die Class_Sql_Adressen,
-- Class_Sql_Regie und Class_Sql_Rechnung nennen. Wird auf einer neuen Datendatei ausgeführt.
CREATE TABLE adrAdressen (
    AdrNrGes NVARCHAR(50),
    Name NVARCHAR(255),
    Vorname NVARCHAR(255),
    Strasse NVARCHAR(255)
);

CREATE TABLE Regie (
    ProjNr NVARCHAR(50),
    ProjAnlage NVARCHAR(255),
    ProjBezeichnung NVARCHAR(255),
    RechnungGedruckt DATETIME,
    Auftraggeber NVARCHAR(255),
    ProjAdr NVARCHAR(50),
    Createdate DATETIME
);

CREATE TABLE Rechnung (
    PROJNR NVARCHAR(50),
    USTBASIS DECIMAL(18, 2)
);
