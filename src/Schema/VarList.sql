-- Variable-list database of one model (made by the Offline-to-Online step): the model's objects
-- by long name and object type.

CREATE TABLE VarList (
    LongName nvarchar(1000) NULL,
    ObjectType int NOT NULL DEFAULT 0
);
