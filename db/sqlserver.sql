-- TL-connect Edit: SQL Server schema (dbSchema = tlconnect) with sample data for trying the program.
-- run.sh also loads it into the PostgreSQL database behind the SQL Server stand-in (stubs/Tds), with PostgreSQL's
-- names for IDENTITY, nvarchar and datetime.
CREATE SCHEMA tlconnect;
GO

CREATE TABLE tlconnect.apikey (
    gid nvarchar(20) NOT NULL PRIMARY KEY,
    apikey nvarchar(100) NOT NULL
);

-- one row a search word
CREATE TABLE tlconnect.kategori (
    kategori nvarchar(200) NOT NULL,
    underkategori nvarchar(200),
    soegeord nvarchar(200)
);

CREATE TABLE tlconnect.tl_customdata (
    gid int IDENTITY(1,1) PRIMARY KEY,
    dokid nvarchar(36) NOT NULL,
    noter nvarchar(max),
    paatalecvr nvarchar(20),
    paataleberettiget nvarchar(max),
    akt nvarchar(500),
    fra_side int,
    til_side int,
    "user" nvarchar(100),
    oprettet datetime,
    servituttekst nvarchar(max),
    startdate datetime,
    enddate datetime
);

-- The land register's servitutter, as the tingbog delivers them
CREATE TABLE tlconnect.tingbog_servitut (
    dokid nvarchar(36) NOT NULL PRIMARY KEY,
    servituttekst nvarchar(max),
    doklink nvarchar(500),
    paataleberettiget nvarchar(max)
);
GO

CREATE VIEW tlconnect.vw_tingbog_servitut_udbredelse AS
    SELECT dokid, servituttekst, doklink, paataleberettiget FROM tlconnect.tingbog_servitut;
GO

INSERT INTO tlconnect.apikey (gid, apikey) VALUES ('1', '3f6c1e0a9b2d4c7e8f1a2b3c4d5e6f70');

INSERT INTO tlconnect.tingbog_servitut VALUES
    ('8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e01', 'Dok om vejret over matr.nr. 7a', 'https://servitut-api.example/TLAPI/v1/export/akt/40_A_123', 'Ejerne af matr.nr. 7b'),
    ('8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e02', 'Dok om forsyningsledninger', 'https://servitut-api.example/TLAPI/v1/export/akt/40_A_124', 'Københavns Kommune'),
    ('8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e03', 'Dok om bebyggelsesregulerende bestemmelser', 'https://servitut-api.example/TLAPI/v1/export/akt/40_B_7', NULL);
