-- Tables of Mono's SqliteMembershipProvider and SqliteRoleProvider (App_Data/aspnetdb.sqlite), which the providers do not create.
CREATE TABLE Users (pId TEXT NOT NULL PRIMARY KEY, Username TEXT NOT NULL, ApplicationName TEXT NOT NULL, Email TEXT, Comment TEXT,
  Password TEXT NOT NULL, PasswordQuestion TEXT, PasswordAnswer TEXT, IsApproved BOOLEAN, LastActivityDate DATETIME, LastLoginDate DATETIME,
  LastPasswordChangedDate DATETIME, CreationDate DATETIME, IsOnLine BOOLEAN, IsLockedOut BOOLEAN, LastLockedOutDate DATETIME,
  FailedPasswordAttemptCount INTEGER, FailedPasswordAttemptWindowStart DATETIME, FailedPasswordAnswerAttemptCount INTEGER,
  FailedPasswordAnswerAttemptWindowStart DATETIME, UNIQUE (Username, ApplicationName));
CREATE TABLE Roles (Rolename TEXT NOT NULL, ApplicationName TEXT NOT NULL, PRIMARY KEY (Rolename, ApplicationName));
CREATE TABLE UsersInRoles (Username TEXT NOT NULL, Rolename TEXT NOT NULL, ApplicationName TEXT NOT NULL, PRIMARY KEY (Username, Rolename, ApplicationName));
