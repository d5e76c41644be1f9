-- Table BCELSEventJournal: tamper and licence-recycle events (LINQ to SQL EventJournal in ValmeVel DAL/EventJournal.designer.cs; EventJournalManager, TableSignature).
CREATE TABLE dbo.BCELSEventJournal (
    EventId int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    EventType tinyint NOT NULL,
    DateCreated datetime NOT NULL)
