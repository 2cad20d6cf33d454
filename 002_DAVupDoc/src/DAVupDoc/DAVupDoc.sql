-- DAVupDoc's example database: the tables its Validate and Generate steps stage data in.
-- The build makes bin/DAVupDoc.mdb from this script:  sqlite3 bin/DAVupDoc.mdb < DAVupDoc.sql
-- The file is an SQLite database opened through the Access ODBC driver's stand-in
-- (stubs/AccessOdbc), which passes Dbq=<file> on to Debian's SQLite ODBC driver.
--
-- Running it again rebuilds the tables empty.
--
-- Column types are chosen for how that driver reports them to System.Data.Odbc:
--   VARCHAR(255) COLLATE NOCASE  Access Text: read back as a string (GetString); compared,
--                 joined and made DISTINCT ignoring case, as Access does (so
--                 [Document_Field]='filename' also finds 'FileName').
--   BIT           Access Yes/No: reported as SQL_BIT, so GetBoolean works; C# bool parameters
--                 store 1/0, which Include=True matches (SQLite's TRUE is 1). Like Access, a
--                 Yes/No column holds no Null: an inserted Null becomes 0 (False).
--   INTEGER PRIMARY KEY AUTOINCREMENT  Access AutoNumber.
-- Hierarchy's FileBy1..5 default to '' because the program reads them with GetString;
-- ExpressionExpanded stays Null until UpdateExpressions sets it.

DROP TABLE IF EXISTS [Configuration];
CREATE TABLE [Configuration] (
    [Property] VARCHAR(255) COLLATE NOCASE,
    [Value]    VARCHAR(255) COLLATE NOCASE
);

DROP TABLE IF EXISTS [Customer Data];
CREATE TABLE [Customer Data] (
    [FileName]     VARCHAR(255) COLLATE NOCASE,
    [Source_Field] VARCHAR(255) COLLATE NOCASE,
    [Source_Value] VARCHAR(255) COLLATE NOCASE
);

DROP TABLE IF EXISTS [Mapped Fields];
CREATE TABLE [Mapped Fields] (
    [Source_Field]    VARCHAR(255) COLLATE NOCASE,
    [Document_Field]  VARCHAR(255) COLLATE NOCASE,
    [Include]         BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    [IsExpression]    BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    [ExpressionValue] VARCHAR(255) COLLATE NOCASE
);

DROP TABLE IF EXISTS [Source Fields];
CREATE TABLE [Source Fields] (
    [Source_Field] VARCHAR(255) COLLATE NOCASE
);

DROP TABLE IF EXISTS [Mapped Properties to Load];
CREATE TABLE [Mapped Properties to Load] (
    [FileName]           VARCHAR(255) COLLATE NOCASE,
    [Source_Field]       VARCHAR(255) COLLATE NOCASE,
    [Source_Value]       VARCHAR(255) COLLATE NOCASE,
    [Document_Field]     VARCHAR(255) COLLATE NOCASE,
    [Include]            BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    [IsExpression]       BIT NOT NULL ON CONFLICT REPLACE DEFAULT 0,
    [ExpressionValue]    VARCHAR(255) COLLATE NOCASE,
    [ExpressionExpanded] VARCHAR(255) COLLATE NOCASE
);

DROP TABLE IF EXISTS [Hierarchy];
CREATE TABLE [Hierarchy] (
    [ID]       INTEGER PRIMARY KEY AUTOINCREMENT,
    [FileName] VARCHAR(255) COLLATE NOCASE,
    [FileBy1]  VARCHAR(255) COLLATE NOCASE DEFAULT '',
    [FileBy2]  VARCHAR(255) COLLATE NOCASE DEFAULT '',
    [FileBy3]  VARCHAR(255) COLLATE NOCASE DEFAULT '',
    [FileBy4]  VARCHAR(255) COLLATE NOCASE DEFAULT '',
    [FileBy5]  VARCHAR(255) COLLATE NOCASE DEFAULT ''
);
