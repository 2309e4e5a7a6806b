INSERT INTO UserProfile (UserId, FirstName, LastName, Gender, Dob, ImageUrl)
VALUES (1, 'Sam', 'Reed', 'M', '1980-01-15', '/images/sam.png');
GO
