-- Machine-wide settings database (AOLSettings.mdf): the projects of this machine and whether
-- an RTO run is active for each.

CREATE TABLE AOLProjects (
    Name nvarchar(255) NOT NULL PRIMARY KEY,
    EORunActive bit NOT NULL DEFAULT 0
);
