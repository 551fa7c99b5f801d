-- Database objects read and written by the DAL: only what its SQL, its EF maps and SqlResources use.

-- Dictionaries

CREATE TABLE FK.AMXTFK (
    id INT NOT NULL PRIMARY KEY,
    super INT NOT NULL DEFAULT 0,
    subtyp INT NOT NULL DEFAULT 0,
    kod VARCHAR(50) NULL,
    nazwa VARCHAR(255) NULL,
    flag INT NOT NULL DEFAULT 0
)
GO

CREATE TABLE FK.XT (
    id INT NOT NULL PRIMARY KEY,
    super INT NULL,
    typ INT NULL,
    kod VARCHAR(50) NULL,
    wartosc DECIMAL(16,2) NULL,
    zawartosc INT NULL,
    data_od DATETIME NULL,
    data_do DATETIME NULL,
    flag INT NOT NULL DEFAULT 0
)
GO

CREATE TABLE FK.FROK (
    rokId SMALLINT NOT NULL PRIMARY KEY,
    katalog VARCHAR(13) NOT NULL,
    poczatek DATETIME NOT NULL,
    koniec DATETIME NOT NULL,
    dlugosc INT NOT NULL,
    zamkniety TINYINT NOT NULL DEFAULT 0,
    mcZamkniety SMALLINT NOT NULL DEFAULT 0,
    schematKosztow SMALLINT NOT NULL DEFAULT 0
)
GO

CREATE TABLE FK.DEKL (
    idx INT NOT NULL PRIMARY KEY,
    typDekl INT NOT NULL,
    nazwa VARCHAR(100) NULL,
    wzor VARCHAR(100) NULL,
    poczatek DATETIME NOT NULL
)
GO

CREATE TABLE FK.POLADEKL (
    id INT NOT NULL PRIMARY KEY,
    IdDekl INT NOT NULL,
    nrpola INT NOT NULL,
    typ INT NOT NULL,
    atrybut VARCHAR(50) NULL,
    makro VARCHAR(255) NULL
)
GO

CREATE TABLE FK.defRej (
    id INT NOT NULL PRIMARY KEY,
    rNazwa VARCHAR(100) NOT NULL,
    srTrwale SMALLINT NOT NULL DEFAULT 0,
    rZs SMALLINT NOT NULL DEFAULT 0,
    warunkowy BIT NOT NULL DEFAULT 0,
    zablok BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE FK.fk_def_dok (
    id INT NOT NULL PRIMARY KEY,
    rokId SMALLINT NOT NULL,
    dSkrot VARCHAR(10) NOT NULL,
    dNazwa VARCHAR(100) NULL,
    dWzor SMALLINT NOT NULL DEFAULT 0,
    dZs SMALLINT NOT NULL DEFAULT 0,
    dAktywny BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE FK.EUExportLimits (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    CountryId INT NOT NULL,
    Year INT NOT NULL,
    ActualAmount DECIMAL(16,2) NULL,
    DefaultAmount DECIMAL(16,2) NULL
)
GO

CREATE PROCEDURE FK.EUExportLimits_UPDATE @Id INT, @ActualAmount DECIMAL(16,2), @DefaultAmount DECIMAL(16,2)
AS
UPDATE FK.EUExportLimits SET ActualAmount = @ActualAmount, DefaultAmount = @DefaultAmount WHERE Id = @Id
GO

CREATE PROCEDURE FK.EUExportLimits_INSERT @CountryId INT, @Year INT, @ActualAmount DECIMAL(16,2), @DefaultAmount DECIMAL(16,2)
AS
INSERT INTO FK.EUExportLimits (CountryId, Year, ActualAmount, DefaultAmount) VALUES (@CountryId, @Year, @ActualAmount, @DefaultAmount)
GO

-- Contractors and permissions

CREATE TABLE SSCommon.STElements (
    ElementId INT NOT NULL PRIMARY KEY,
    Guid UNIQUEIDENTIFIER NOT NULL,
    ElementKindId INT NOT NULL,
    Title VARCHAR(255) NULL,
    Shortcut VARCHAR(50) NULL,
    Position INT NOT NULL DEFAULT 0,
    Active BIT NOT NULL DEFAULT 1
)
GO

CREATE TABLE SSCommon.STContractors (
    Id INT NOT NULL PRIMARY KEY,
    MainElement UNIQUEIDENTIFIER NOT NULL,
    Name VARCHAR(255) NULL,
    NIP VARCHAR(20) NULL
)
GO

CREATE TABLE SSCommon.STElementKinds (
    ElementKindId INT NOT NULL PRIMARY KEY,
    Owner VARCHAR(10) NOT NULL,
    Shortcut VARCHAR(10) NOT NULL
)
GO

CREATE TABLE SSCommon.STEKOperations (
    OperationId INT NOT NULL PRIMARY KEY,
    ElementKindId INT NOT NULL,
    Name VARCHAR(100) NOT NULL
)
GO

CREATE TABLE SSCommon.STEffPerm (
    UserId INT NOT NULL,
    OperId INT NOT NULL
)
GO

CREATE TABLE FK.khjednokrotni (
    id INT NOT NULL,
    rokId SMALLINT NOT NULL,
    nip VARCHAR(20) NULL,
    nazwa VARCHAR(255) NULL,
    PRIMARY KEY (id, rokId)
)
GO

-- Documents, settlements and bank operations

CREATE TABLE FK.dokumenty (
    id INT NOT NULL,
    rokId SMALLINT NOT NULL,
    skrot VARCHAR(10) NOT NULL,
    numer INT NOT NULL DEFAULT 0,
    nazwa VARCHAR(100) NULL,
    sygnatura VARCHAR(50) NULL,
    datadok DATETIME NOT NULL,
    dataokr DATETIME NOT NULL,
    PRIMARY KEY (id, rokId)
)
GO

-- Numbers the year's documents of one journal dated from @from to @to, from @next on, ordered by
-- date (@sort 0) or by id (@sort 1); only unnumbered ones (numer 0) unless @all is 1. Each
-- renumbered document gets @sygnatura. Returns how many were numbered and the next free number.
CREATE PROCEDURE FK.fk_RenumberDocuments @year SMALLINT, @from DATETIME, @to DATETIME, @shortcut VARCHAR(10), @next INT, @sygnatura VARCHAR(50), @all INT, @sort INT
AS
BEGIN
    SELECT d.id, ROW_NUMBER() OVER (ORDER BY CASE WHEN @sort = 1 THEN d.id ELSE 0 END, d.dataokr, d.id) + @next - 1 AS nowyNumer
    INTO #numery
    FROM FK.dokumenty d
    WHERE d.rokId = @year AND d.skrot = @shortcut AND d.dataokr >= @from AND d.dataokr <= @to AND (@all = 1 OR d.numer = 0)

    UPDATE FK.dokumenty SET numer = (SELECT n.nowyNumer FROM #numery n WHERE n.id = dokumenty.id), sygnatura = @sygnatura
    WHERE rokId = @year AND id IN (SELECT id FROM #numery)

    SELECT COUNT(*) AS Renumbered, COUNT(*) + @next AS NextNumber FROM #numery
END
GO

CREATE TABLE FK.rozrachunki (
    dokId INT NOT NULL,
    dokRok SMALLINT NOT NULL,
    idDokRozK INT NOT NULL
)
GO

CREATE TABLE FK.operacjeBankowe (
    id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    data DATETIME NOT NULL,
    khId INT NOT NULL,
    opis VARCHAR(255) NULL,
    kwota DECIMAL(16,2) NOT NULL,
    kwotaRozliczona DECIMAL(16,2) NOT NULL DEFAULT 0
)
GO

-- The bank operations dated from @from to @to of one contractor, or of every contractor when
-- @contratorsId is 0; with @showOnlyDiscrepancies 1 only those whose settled amount differs from
-- their amount.
CREATE PROCEDURE FK.fk_GetBankingOperations @from DATETIME, @to DATETIME, @showOnlyDiscrepancies BIT, @contratorsId INT
AS
SELECT id AS Id, data AS Date, khId AS ContractorId, opis AS Description, kwota AS Amount, kwotaRozliczona AS SettledAmount
FROM FK.operacjeBankowe
WHERE data >= @from AND data <= @to AND (@contratorsId = 0 OR khId = @contratorsId)
    AND (@showOnlyDiscrepancies = 0 OR kwota <> kwotaRozliczona)
ORDER BY data, id
GO

-- EDP exceptions

CREATE TABLE FK.TABEXC (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    rokId INT NOT NULL,
    dokId INT NOT NULL,
    kategoria INT NOT NULL,
    kwota DECIMAL(16,2) NOT NULL DEFAULT 0,
    kwotaAuto DECIMAL(16,2) NOT NULL DEFAULT 0,
    kwotaDok DECIMAL(16,2) NOT NULL DEFAULT 0
)
GO

CREATE VIEW FK.EdpExceptionsCardIndexView
AS
SELECT id AS Id, rokId AS YearId, dokId AS DocumentId, kategoria AS Category, kwota AS Amount,
    kwotaAuto AS AutomaticallyCalculatedAmount, kwotaDok AS DocumentAmount
FROM FK.TABEXC
GO

-- Currencies

CREATE TABLE FK.Currencies (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Symbol VARCHAR(3) NOT NULL,
    Name VARCHAR(100) NULL
)
GO

CREATE TABLE FK.ExchangeRates (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Date DATETIME NOT NULL,
    Currency VARCHAR(3) NOT NULL,
    TableName VARCHAR(50) NULL,
    BuyingRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    SellingRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    AverageRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    Remarks VARCHAR(255) NULL,
    IsUsed BIT NOT NULL DEFAULT 0
)
GO

CREATE TABLE FK.ProfileStrings (
    FileName VARCHAR(50) NOT NULL,
    Section VARCHAR(50) NOT NULL,
    [Key] VARCHAR(50) NOT NULL,
    Value VARCHAR(255) NULL,
    PRIMARY KEY (FileName, Section, [Key])
)
GO

-- Billing plans (RMK)

CREATE TABLE FK.rozliczeniaMiedzyokr (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    dokTworzId INT NOT NULL,
    dokTworzRokId SMALLINT NOT NULL,
    zapisTworzIdDlaRozliczen INT NOT NULL,
    dokTworzBufor TINYINT NOT NULL,
    strona SMALLINT NOT NULL,
    zapisTworzSynt INT NOT NULL,
    zapisTworzPoz1 INT NOT NULL,
    zapisTworzPoz2 INT NOT NULL,
    zapisTworzPoz3 INT NOT NULL,
    zapisTworzPoz4 INT NOT NULL,
    zapisTworzPoz5 INT NOT NULL,
    data DATETIME NOT NULL,
    kwota FLOAT NOT NULL,
    tresc VARCHAR(255) NULL,
    dokRozliczId INT NULL,
    dokRozliczRokId SMALLINT NULL,
    zapisRozliczIdDlaRozliczen INT NULL,
    dokRozliczBufor TINYINT NULL,
    zapisRozliczSynt INT NOT NULL,
    zapisRozliczPoz1 INT NOT NULL,
    zapisRozliczPoz2 INT NOT NULL,
    zapisRozliczPoz3 INT NOT NULL,
    zapisRozliczPoz4 INT NOT NULL,
    zapisRozliczPoz5 INT NOT NULL,
    korekta BIT NOT NULL,
    stan TINYINT NOT NULL,
    uwagi VARCHAR(255) NULL
)
GO

CREATE TABLE FK.RMK_RozliczeniaMiedzyokrBezDokumentu (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    BillingPlanId UNIQUEIDENTIFIER NOT NULL,
    BillingPlanCost FLOAT NOT NULL,
    BillingPlanDate DATETIME NOT NULL,
    BillingPlanDescription VARCHAR(255) NULL,
    dokTworzId INT NOT NULL,
    dokTworzRokId SMALLINT NOT NULL,
    zapisTworzIdDlaRozliczen INT NOT NULL,
    dokTworzBufor TINYINT NOT NULL,
    strona SMALLINT NOT NULL,
    zapisTworzSynt INT NOT NULL,
    zapisTworzPoz1 INT NOT NULL,
    zapisTworzPoz2 INT NOT NULL,
    zapisTworzPoz3 INT NOT NULL,
    zapisTworzPoz4 INT NOT NULL,
    zapisTworzPoz5 INT NOT NULL,
    data DATETIME NOT NULL,
    kwota FLOAT NOT NULL,
    tresc VARCHAR(255) NULL,
    dokRozliczId INT NULL,
    dokRozliczRokId SMALLINT NULL,
    zapisRozliczIdDlaRozliczen INT NULL,
    dokRozliczBufor TINYINT NULL,
    zapisRozliczSynt INT NOT NULL,
    zapisRozliczPoz1 INT NOT NULL,
    zapisRozliczPoz2 INT NOT NULL,
    zapisRozliczPoz3 INT NOT NULL,
    zapisRozliczPoz4 INT NOT NULL,
    zapisRozliczPoz5 INT NOT NULL,
    korekta BIT NOT NULL,
    stan TINYINT NOT NULL,
    uwagi VARCHAR(255) NULL
)
GO

CREATE TABLE FK.RMK_BillingPlanAdditionalAccounts (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    PeriodMonthAndYear DATETIME NOT NULL,
    BillingPlanId UNIQUEIDENTIFIER NULL,
    dokTworzId INT NULL,
    dokTworzRokId SMALLINT NULL,
    zapisTworzIdDlaRozliczen INT NULL,
    DueCost FLOAT NOT NULL,
    DueAccount VARCHAR(50) NULL,
    HaveCost FLOAT NOT NULL,
    HavAccount VARCHAR(50) NULL,
    DivisionSide INT NULL,
    InstallmentAdditionalAccountType INT NOT NULL
)
GO

CREATE PROCEDURE FK.RMK_DeleteBillingPlan @dokTworzId INT, @dokTworzRokId SMALLINT, @zapisTworzIdDlaRozliczen INT
AS
BEGIN
    DELETE FROM FK.rozliczeniaMiedzyokr
    WHERE dokTworzId = @dokTworzId AND dokTworzRokId = @dokTworzRokId AND zapisTworzIdDlaRozliczen = @zapisTworzIdDlaRozliczen
    DELETE FROM FK.RMK_BillingPlanAdditionalAccounts
    WHERE dokTworzId = @dokTworzId AND dokTworzRokId = @dokTworzRokId AND zapisTworzIdDlaRozliczen = @zapisTworzIdDlaRozliczen
END
GO

CREATE PROCEDURE FK.RMK_DeleteBillingPlanWithoutDocument @billingPlanId UNIQUEIDENTIFIER
AS
BEGIN
    DELETE FROM FK.RMK_RozliczeniaMiedzyokrBezDokumentu WHERE BillingPlanId = @billingPlanId
    DELETE FROM FK.RMK_BillingPlanAdditionalAccounts WHERE BillingPlanId = @billingPlanId
END
GO

CREATE PROCEDURE FK.RMK_SetBillingPlanState @dokTworzId INT, @dokTworzRokId SMALLINT, @zapisTworzIdDlaRozliczen INT, @state TINYINT
AS
UPDATE FK.rozliczeniaMiedzyokr SET stan = @state
WHERE dokTworzId = @dokTworzId AND dokTworzRokId = @dokTworzRokId AND zapisTworzIdDlaRozliczen = @zapisTworzIdDlaRozliczen
GO

CREATE PROCEDURE FK.RMK_SetBillingPlanWithoutDocumentState @billingPlanId UNIQUEIDENTIFIER, @state TINYINT
AS
UPDATE FK.RMK_RozliczeniaMiedzyokrBezDokumentu SET stan = @state WHERE BillingPlanId = @billingPlanId
GO

-- Accounts and records of documents

-- One row per account of a year: a synthetic account has poz1..poz5 0, an analytic one of level n has
-- its positions 1..n set and the deeper ones 0. slownik 1: the account's positions come from a
-- dictionary (e.g. contractors), so there can be very many of them.
CREATE TABLE FK.konta (
    rokId SMALLINT NOT NULL,
    synt INT NOT NULL,
    poz1 INT NOT NULL DEFAULT 0,
    poz2 INT NOT NULL DEFAULT 0,
    poz3 INT NOT NULL DEFAULT 0,
    poz4 INT NOT NULL DEFAULT 0,
    poz5 INT NOT NULL DEFAULT 0,
    nazwa VARCHAR(100) NULL,
    slownik BIT NOT NULL DEFAULT 0,
    PRIMARY KEY (rokId, synt, poz1, poz2, poz3, poz4, poz5)
)
GO

-- Each account with the names of the accounts on its path, level by level.
CREATE VIEW FK.kontaNazwy
AS
SELECT k.rokId, k.synt AS Synt, k.poz1 AS Lvl1, k.poz2 AS Lvl2, k.poz3 AS Lvl3, k.poz4 AS Lvl4, k.poz5 AS Lvl5, k.slownik,
    k0.nazwa AS SyntName, k1.nazwa AS NameLvl1, k2.nazwa AS NameLvl2, k3.nazwa AS NameLvl3, k4.nazwa AS NameLvl4, k5.nazwa AS NameLvl5
FROM FK.konta k
LEFT JOIN FK.konta k0 ON k0.rokId = k.rokId AND k0.synt = k.synt AND k0.poz1 + k0.poz2 + k0.poz3 + k0.poz4 + k0.poz5 = 0
LEFT JOIN FK.konta k1 ON k1.rokId = k.rokId AND k1.synt = k.synt AND k1.poz1 = k.poz1 AND k1.poz2 + k1.poz3 + k1.poz4 + k1.poz5 = 0
LEFT JOIN FK.konta k2 ON k2.rokId = k.rokId AND k2.synt = k.synt AND k2.poz1 = k.poz1 AND k2.poz2 = k.poz2 AND k2.poz3 + k2.poz4 + k2.poz5 = 0
LEFT JOIN FK.konta k3 ON k3.rokId = k.rokId AND k3.synt = k.synt AND k3.poz1 = k.poz1 AND k3.poz2 = k.poz2 AND k3.poz3 = k.poz3 AND k3.poz4 + k3.poz5 = 0
LEFT JOIN FK.konta k4 ON k4.rokId = k.rokId AND k4.synt = k.synt AND k4.poz1 = k.poz1 AND k4.poz2 = k.poz2 AND k4.poz3 = k.poz3 AND k4.poz4 = k.poz4 AND k4.poz5 = 0
LEFT JOIN FK.konta k5 ON k5.rokId = k.rokId AND k5.synt = k.synt AND k5.poz1 = k.poz1 AND k5.poz2 = k.poz2 AND k5.poz3 = k.poz3 AND k5.poz4 = k.poz4 AND k5.poz5 = k.poz5
GO

-- Records of the documents in FK.dokumenty: side (strona 1 Wn, 0 Ma), account, amount, description.
-- idDlaRozliczen identifies the record for settlements (the billing plans' zapisTworzIdDlaRozliczen).
CREATE TABLE FK.zapisy (
    id INT NOT NULL,
    rokId SMALLINT NOT NULL,
    dokId INT NOT NULL,
    idDlaRozliczen INT NOT NULL,
    strona SMALLINT NOT NULL,
    synt INT NOT NULL,
    poz1 INT NOT NULL DEFAULT 0,
    poz2 INT NOT NULL DEFAULT 0,
    poz3 INT NOT NULL DEFAULT 0,
    poz4 INT NOT NULL DEFAULT 0,
    poz5 INT NOT NULL DEFAULT 0,
    kwota FLOAT NOT NULL,
    opis VARCHAR(255) NULL,
    PRIMARY KEY (id, rokId)
)
GO

-- The synthetic accounts of a year whose records create billing plans.
CREATE TABLE FK.RMK_BillingPlanAccounts (
    Id INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    YearId SMALLINT NOT NULL,
    Synt INT NOT NULL
)
GO

-- Installments of the plans in the preview: one row per plan, month and correction flag, sides as the
-- plan's strona. Id is the plan id of SqlResources.BillingPlanPreviewDocs (the plan's lowest row Id).
CREATE VIEW FK.RMK_BillingPlanPreviewInstallments
AS
SELECT p.Id, r.data AS Date, r.korekta AS IsCorrection, SUM(r.kwota) AS Cost, CAST(r.strona AS INT) AS Side,
    CAST(CASE WHEN MAX(r.dokRozliczId) IS NULL THEN 0 ELSE 1 END AS BIT) AS IsBilled,
    MAX(r.dokRozliczId) AS BillingDocumentId, MAX(r.dokRozliczRokId) AS BillingDocumentYearId
FROM FK.rozliczeniaMiedzyokr r
JOIN (SELECT MIN(Id) AS Id, dokTworzId, dokTworzRokId, zapisTworzIdDlaRozliczen FROM FK.rozliczeniaMiedzyokr
    GROUP BY dokTworzId, dokTworzRokId, zapisTworzIdDlaRozliczen) p
    ON p.dokTworzId = r.dokTworzId AND p.dokTworzRokId = r.dokTworzRokId AND p.zapisTworzIdDlaRozliczen = r.zapisTworzIdDlaRozliczen
GROUP BY p.Id, r.data, r.korekta, r.strona
GO

CREATE VIEW FK.RMK_BillingPlanPreviewInstallmentsWithoutDocument
AS
SELECT BillingPlanId, data AS Date, korekta AS IsCorrection, SUM(kwota) AS Cost, CAST(strona AS INT) AS Side,
    CAST(CASE WHEN MAX(dokRozliczId) IS NULL THEN 0 ELSE 1 END AS BIT) AS IsBilled,
    MAX(dokRozliczId) AS BillingDocumentId, MAX(dokRozliczRokId) AS BillingDocumentYearId
FROM FK.RMK_RozliczeniaMiedzyokrBezDokumentu
GROUP BY BillingPlanId, data, korekta, strona
GO
