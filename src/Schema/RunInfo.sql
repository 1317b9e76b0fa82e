-- Run-information database (RunInfo.mdf): the global time stamps ("DBChange", "LineOutEnd"),
-- each an OLE Automation date (days since 1899-12-30) kept as a float.

CREATE TABLE GlobalTimeStamps (
    Name nvarchar(50) NOT NULL PRIMARY KEY,
    TimeStamp float NOT NULL DEFAULT 0
);
