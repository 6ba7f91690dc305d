-- dralefen_web: the log tables that EvraNix.Login and EvraNix.Tools write, and their procedures.
-- Batches are separated by GO lines.

CREATE TABLE [BadLoginAttempts] (
    Loggeduser VARCHAR(60),
    httpReferer VARCHAR(255),
    httpIP VARCHAR(45),
    httpHost VARCHAR(255),
    ATTEMPT_DATE DATETIME
);
GO

CREATE TABLE [SearchAttempts] (
    Loggeduser VARCHAR(60),
    searchtype VARCHAR(30),
    searchInfo VARCHAR(255),
    SEARCH_DATE DATETIME
);
GO

CREATE PROCEDURE savedBadLoginAttempt @Loggeduser VARCHAR(60), @httpReferer VARCHAR(255), @httpIP VARCHAR(45),
    @httpHost VARCHAR(255) AS
INSERT INTO [BadLoginAttempts] (Loggeduser, httpReferer, httpIP, httpHost, ATTEMPT_DATE)
    VALUES (@Loggeduser, @httpReferer, @httpIP, @httpHost, CURRENT_TIMESTAMP);
GO

CREATE PROCEDURE savedSearchAttempt @Loggeduser VARCHAR(60), @searchtype VARCHAR(30), @searchInfo VARCHAR(255) AS
INSERT INTO [SearchAttempts] (Loggeduser, searchtype, searchInfo, SEARCH_DATE)
    VALUES (@Loggeduser, @searchtype, @searchInfo, CURRENT_TIMESTAMP);
GO
