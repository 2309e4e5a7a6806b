CREATE TABLE UserProfile
(
    UserId INT PRIMARY KEY,
    FirstName VARCHAR(100),
    LastName VARCHAR(100),
    Gender CHAR(1),
    Dob DATE,
    ImageUrl VARCHAR(150)
);
GO

CREATE PROCEDURE UserProfile_Update
    @UserId INT,
    @FirstName VARCHAR(100),
    @LastName VARCHAR(100),
    @Gender CHAR(1),
    @Dob DATE,
    @ImageUrl VARCHAR(150)
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM UserProfile WHERE UserId = @UserId)
        THROW 50001, 'The user profile does not exist.', 1;
    UPDATE UserProfile
    SET FirstName = @FirstName, LastName = @LastName, Gender = @Gender, Dob = @Dob, ImageUrl = @ImageUrl
    WHERE UserId = @UserId;
END
GO
