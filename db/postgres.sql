-- TL-connect Edit: PostgreSQL schema (dbSchema = tlconnect) with sample data for trying the program.
DROP SCHEMA IF EXISTS tlconnect CASCADE;
CREATE SCHEMA tlconnect;

CREATE TABLE tlconnect.apikey (
    gid serial PRIMARY KEY,
    apikey text NOT NULL
);

CREATE TABLE tlconnect.kategori (
    overkategori text NOT NULL,
    kategori text,
    soegeord text[]
);

CREATE TABLE tlconnect.tl_customdata (
    gid integer GENERATED ALWAYS AS IDENTITY PRIMARY KEY,
    dokid uuid NOT NULL,
    noter text,
    paatalecvr text,
    paataleberettiget text,
    akt text,
    fra_side integer,
    til_side integer,
    "user" text,
    oprettet timestamp,
    servituttekst text,
    startdate timestamp,
    enddate timestamp
);

-- The land register's servitutter, as the tingbog delivers them
CREATE TABLE tlconnect.tingbog_servitut (
    dokid uuid PRIMARY KEY,
    servituttekst text,
    doklink text,
    paataleberettiget text
);

CREATE VIEW tlconnect.vw_tingbog_servitut_udbredelse AS
    SELECT dokid, servituttekst, doklink, paataleberettiget FROM tlconnect.tingbog_servitut;

INSERT INTO tlconnect.apikey (apikey) VALUES ('3f6c1e0a9b2d4c7e8f1a2b3c4d5e6f70');

INSERT INTO tlconnect.tingbog_servitut VALUES
    ('8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e01', 'Dok om vejret over matr.nr. 7a', 'https://servitut-api.example/TLAPI/v1/export/akt/40_A_123', 'Ejerne af matr.nr. 7b'),
    ('8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e02', 'Dok om forsyningsledninger', 'https://servitut-api.example/TLAPI/v1/export/akt/40_A_124', 'Københavns Kommune'),
    ('8c2f4a10-5d3e-4b7a-9f21-0a1b2c3d4e03', 'Dok om bebyggelsesregulerende bestemmelser', 'https://servitut-api.example/TLAPI/v1/export/akt/40_B_7', NULL);
