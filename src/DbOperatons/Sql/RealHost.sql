-- RealHost.sql: the objects the library needs on a real Microsoft SQL Server besides the tables
-- of its EF model (DatabaseEntities), which this script does not create. They are what the
-- hand-written T-SQL of the library reads and writes: the tick/date functions, the tables of the
-- alerts and of the AI readings and questions. Run it on the library's database after the EF
-- tables exist (SQL Server 2016 SP1 or later, for CREATE OR ALTER and DATEDIFF_BIG), together
-- with Views.sql beside it (the views read as entity sets, plain SQL shared with the stand-in).
-- It can be run again: existing tables are kept, missing columns are added, functions are
-- replaced.
--
-- Dates are stored as .NET ticks (100 ns since 0001-01-01) in bigint columns. Line and document
-- types are the numbers of Common.Enum.DocumentLineType and DocumentType, as the library stores
-- them: DocumentType 12 = SellCashBarrier, 2 = CustomerDeliveryNote, 1 = CustomerInvoice;
-- DocumentLineType 52 = Item.

SET ANSI_NULLS ON;
SET QUOTED_IDENTIFIER ON;
GO

-- Ticks of a date, for D.Date >= dbo.ToTicks('20260310') in the statistics queries: a
-- 'yyyyMMdd' text converts to datetime2 on the call.
CREATE OR ALTER FUNCTION dbo.ToTicks (@value datetime2(7))
RETURNS bigint
WITH SCHEMABINDING
AS
BEGIN
    RETURN DATEDIFF_BIG(DAY, CAST('00010101' AS datetime2(7)), @value) * CAST(864000000000 AS bigint)
        + DATEDIFF_BIG(NANOSECOND, CAST(CAST(@value AS date) AS datetime2(7)), @value) / 100;
END;
GO

-- The date and time of a tick count (NULL for NULL), for YEAR() and DATEPART().
CREATE OR ALTER FUNCTION dbo.ToDateTime (@ticks bigint)
RETURNS datetime2(7)
WITH SCHEMABINDING
AS
BEGIN
    RETURN DATEADD(NANOSECOND, CAST(@ticks % 10000000 AS int) * 100,
        DATEADD(SECOND, CAST((@ticks % CAST(864000000000 AS bigint)) / 10000000 AS int),
        DATEADD(DAY, CAST(@ticks / CAST(864000000000 AS bigint) AS int), CAST('00010101' AS datetime2(7)))));
END;
GO

-- Per-user state of each kind of alert (IDbAvvisi): AlertKey is the TipoAvviso name; the times
-- are ticks. ReadKeys holds the read cases as "3_5,9" (ranges and single IDs).
IF OBJECT_ID(N'dbo.UserAlerts', N'U') IS NULL
    CREATE TABLE dbo.UserAlerts
    (
        UserId bigint NOT NULL,
        AlertKey varchar(60) NOT NULL,
        SnoozedUntil bigint NULL,
        LastShown bigint NULL,
        ReadKeys varchar(max) NULL,
        ReadAt bigint NULL,
        UpdateDate bigint NOT NULL,
        CONSTRAINT PK_UserAlerts PRIMARY KEY (UserId, AlertKey)
    );
GO
IF COL_LENGTH('dbo.UserAlerts', 'ReadKeys') IS NULL
    ALTER TABLE dbo.UserAlerts ADD ReadKeys varchar(max) NULL;
IF COL_LENGTH('dbo.UserAlerts', 'ReadAt') IS NULL
    ALTER TABLE dbo.UserAlerts ADD ReadAt bigint NULL;
GO

-- Alert settings shared by the clients (IDbAvvisi.GetImpostazioniAvvisi / SalvaImpostazioniAvvisi,
-- read by CalcolaAvvisi), in a ServerConfig table of the EF model: days ahead for critical and
-- important lot expiries, days back for expired lots and late payments, days ahead for payments
-- and promotions, hours before critical alerts repeat, and the AI credit threshold. NULL leaves a
-- setting unset.
IF COL_LENGTH('dbo.ServerConfig', 'AlertCriticalLotsDays') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertCriticalLotsDays int NULL;
IF COL_LENGTH('dbo.ServerConfig', 'AlertImportantLotsDays') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertImportantLotsDays int NULL;
IF COL_LENGTH('dbo.ServerConfig', 'AlertOverdueDays') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertOverdueDays int NULL;
IF COL_LENGTH('dbo.ServerConfig', 'AlertPaymentsDays') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertPaymentsDays int NULL;
IF COL_LENGTH('dbo.ServerConfig', 'AlertPromoDays') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertPromoDays int NULL;
IF COL_LENGTH('dbo.ServerConfig', 'AlertRepeatCriticalHours') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertRepeatCriticalHours int NULL;
IF COL_LENGTH('dbo.ServerConfig', 'AlertAiCreditBelow') IS NULL
    ALTER TABLE dbo.ServerConfig ADD AlertAiCreditBelow float NULL;
GO

-- Document readings of the AI service (IDbLettureIa.AddLetturaIa / GetLettureIa), read back with
-- SqlQuery<LetturaIaModel>: each column has the type of its model property (double = float,
-- decimal = decimal, Guid = uniqueidentifier) and the length of its insert parameter.
IF OBJECT_ID(N'dbo.AiDocumentReadings', N'U') IS NULL
    CREATE TABLE dbo.AiDocumentReadings
    (
        ID bigint IDENTITY(1, 1) NOT NULL CONSTRAINT PK_AiDocumentReadings PRIMARY KEY,
        ReadingDate datetime NOT NULL,
        UserName nvarchar(100) NULL,
        Context nvarchar(20) NULL,
        Files nvarchar(1000) NULL,
        Pages int NULL,
        Success bit NOT NULL,
        Message nvarchar(400) NULL,
        DocumentType nvarchar(40) NULL,
        SupplierName nvarchar(200) NULL,
        SupplierVat nvarchar(30) NULL,
        DocumentNumber nvarchar(60) NULL,
        DocumentDate nvarchar(20) NULL,
        Lines int NULL,
        Model nvarchar(60) NULL,
        ServiceSeconds decimal(9, 1) NULL,
        TotalSeconds float NULL,
        CostEur float NULL,
        BalanceAfter decimal(12, 4) NULL,
        OperationId uniqueidentifier NULL
    );
GO
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_AiDocumentReadings_ReadingDate' AND object_id = OBJECT_ID(N'dbo.AiDocumentReadings'))
    CREATE INDEX IX_AiDocumentReadings_ReadingDate ON dbo.AiDocumentReadings (ReadingDate);
GO

-- Questions to the AI assistant (IDbLettureIa.AddDomandaAssistenteIa / GetDomandeAssistenteIa),
-- read back with SqlQuery<DomandaAssistenteIaModel>. A missing question is stored as ''.
IF OBJECT_ID(N'dbo.AiAssistantQuestions', N'U') IS NULL
    CREATE TABLE dbo.AiAssistantQuestions
    (
        ID bigint IDENTITY(1, 1) NOT NULL CONSTRAINT PK_AiAssistantQuestions PRIMARY KEY,
        QuestionDate datetime NOT NULL,
        UserName nvarchar(100) NULL,
        Question nvarchar(2000) NOT NULL,
        Answer nvarchar(max) NULL,
        Sources nvarchar(1000) NULL,
        Success bit NOT NULL,
        Message nvarchar(400) NULL,
        Model nvarchar(60) NULL,
        ServiceSeconds decimal(9, 1) NULL,
        TotalSeconds float NULL,
        CostEur float NULL,
        BalanceAfter decimal(12, 4) NULL,
        OperationId uniqueidentifier NULL
    );
GO
IF NOT EXISTS (SELECT 1 FROM sys.indexes WHERE name = N'IX_AiAssistantQuestions_QuestionDate' AND object_id = OBJECT_ID(N'dbo.AiAssistantQuestions'))
    CREATE INDEX IX_AiAssistantQuestions_QuestionDate ON dbo.AiAssistantQuestions (QuestionDate);
GO

-- Suppliers serving a postal code (updateCapSuppliers): a table of the EF model that the
-- server's existing database may not have yet.
IF OBJECT_ID(N'dbo.CapSuppliers', N'U') IS NULL
    CREATE TABLE dbo.CapSuppliers
    (
        ID bigint IDENTITY(1,1) NOT NULL CONSTRAINT PK_CapSuppliers PRIMARY KEY,
        CapID bigint NOT NULL,
        SupplierID bigint NOT NULL
    );
GO
