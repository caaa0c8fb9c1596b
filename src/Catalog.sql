-- The catalogue database (backup.mdb in the ClientDB folder): the tables and columns the control reads and writes.
CREATE TABLE SetNames (
    ID INTEGER PRIMARY KEY,
    Name TEXT
);

CREATE TABLE LongPaths (
    PathID INTEGER PRIMARY KEY,
    LongPath TEXT
);

CREATE TABLE LongPaths256 (
    LPathID INTEGER PRIMARY KEY
);

CREATE TABLE [Catalog] (
    ID INTEGER PRIMARY KEY,
    DateStamp DATETIME,
    SetNameID INTEGER,
    Extension TEXT,
    File TEXT,
    Restore INTEGER DEFAULT 0,
    Status INTEGER DEFAULT 0,
    Attributes TEXT,
    Filename TEXT,
    StoreMethod INTEGER DEFAULT 0,
    StoreName TEXT,
    LongPathID INTEGER,
    OrigSize DOUBLE DEFAULT 0,
    PrepSize DOUBLE DEFAULT 0,
    TrfResult INTEGER DEFAULT 0,
    PrepResult INTEGER DEFAULT 0,
    Patch INTEGER DEFAULT 0,
    FullPFolder TEXT,
    SubFolder TEXT,
    EncryptMethod INTEGER DEFAULT 0,
    Plugin TEXT,
    ModifiedDate DATETIME,
    PatchName TEXT DEFAULT '',
    DependentFolder TEXT,
    [Delete] INTEGER DEFAULT 0,
    LPathID INTEGER DEFAULT 0,
    BackupLocation TEXT DEFAULT ''
);

CREATE TABLE [Patch] (
    ID INTEGER PRIMARY KEY,
    CatalogID INTEGER,
    Filename TEXT,
    BasePatchname TEXT,
    PatchStatus INTEGER DEFAULT 0
);
