-- Stand-in for the Encore Pro SQL Server database, which can't be had here: the tables and the stored procedures
-- that HL7DataAccess calls, under the same names and parameter names. The procedures name each column by its
-- table, since MariaDB reads a bare name that a parameter also has as the parameter.

-- InteractionTypeID: 1 compliance download, 2 prescription, 3 HL7 order (Encore.DataContainers.InteractionTypes).
CREATE TABLE Interactions (
	InteractionID INT AUTO_INCREMENT PRIMARY KEY,
	InteractionTypeID SMALLINT NOT NULL,
	PatientID INT NOT NULL,
	CompanyID SMALLINT NOT NULL,
	InteractionGUID CHAR(36) NOT NULL,
	CreatedBy INT NULL,
	Username VARCHAR(50) NULL,
	LastUpdateTime DATETIME NOT NULL,
	InteractionTime DATETIME NOT NULL
);

CREATE TABLE HL7Orders (
	InteractionID INT PRIMARY KEY,
	OrderNumber VARCHAR(50) NULL,
	DeviceID SMALLINT NULL,
	UnitModeID SMALLINT NULL,
	UnitModeGroupID INT NULL,
	TransactionTime DATETIME NULL,
	EffectiveTime DATETIME NULL,
	PatientClass VARCHAR(50) NULL,
	Location VARCHAR(100) NULL,
	Active BOOL NOT NULL DEFAULT 1
);

-- The HL7 state of an interaction that Encore has to send: Pending, Sent or Failed.
CREATE TABLE HL7Queue (
	InteractionID INT PRIMARY KEY,
	Status VARCHAR(7) NOT NULL,
	FailureReason VARCHAR(1000) NULL
);

CREATE TABLE HL7Settings (
	CompanyID SMALLINT PRIMARY KEY,
	HL7Enabled BOOL NOT NULL,
	ResultsTrigger VARCHAR(50) NULL,
	OnlyActiveOrders BOOL NOT NULL,
	PollForPrescriptions BOOL NOT NULL,
	PollForComplianceData BOOL NOT NULL
);

CREATE TABLE Offices (
	OfficeID INT AUTO_INCREMENT PRIMARY KEY,
	CompanyID SMALLINT NOT NULL,
	OfficeName VARCHAR(100) NOT NULL
);

CREATE TABLE Clinicians (
	ClinicianID INT AUTO_INCREMENT PRIMARY KEY,
	CompanyID SMALLINT NOT NULL,
	FirstName VARCHAR(50) NOT NULL,
	LastName VARCHAR(50) NOT NULL
);

CREATE TABLE People (
	PersonID INT AUTO_INCREMENT PRIMARY KEY,
	FirstName VARCHAR(50) NULL,
	LastName VARCHAR(50) NULL,
	Title VARCHAR(50) NULL,
	Email VARCHAR(100) NULL,
	OfficeID INT NULL
);

CREATE TABLE Users (
	UserID INT AUTO_INCREMENT PRIMARY KEY,
	Username VARCHAR(50) NOT NULL UNIQUE,
	Password BINARY(20) NOT NULL,
	PersonID INT NOT NULL,
	CompanyID SMALLINT NOT NULL,
	Deleted BOOL NOT NULL,
	Locked BOOL NOT NULL,
	CreatedBy VARCHAR(50) NULL
);

-- RoleID: 1 administrator, 2 clinician (Encore.Utilities.DAToEncoreUserRoleMappingUtility).
CREATE TABLE PersonRoles (
	PersonID INT NOT NULL,
	RoleID INT NOT NULL,
	PRIMARY KEY (PersonID, RoleID)
);

DELIMITER //

CREATE PROCEDURE InsertInteraction(IN Username VARCHAR(50), IN CompanyID SMALLINT, IN InteractionTypeID SMALLINT, IN PatientID INT,
	IN CreatedBy INT, IN InteractionGUID CHAR(36), IN LastUpdateTime DATETIME, IN InteractionTime DATETIME,
	OUT InteractionID INT, OUT InteractionGUIDout CHAR(36))
BEGIN
	SET InteractionGUIDout = COALESCE(InteractionGUID, UUID());
	INSERT INTO Interactions (InteractionTypeID, PatientID, CompanyID, InteractionGUID, CreatedBy, Username, LastUpdateTime, InteractionTime)
		VALUES (InteractionTypeID, PatientID, CompanyID, InteractionGUIDout, CreatedBy, Username, LastUpdateTime, InteractionTime);
	SET InteractionID = LAST_INSERT_ID();
END //

CREATE PROCEDURE CreateNewProcedureOrder(IN Username VARCHAR(50), IN CompanyID SMALLINT, IN PatientID INT, IN CreatedBy INT,
	IN InteractionGUID CHAR(36), IN LastUpdateTime DATETIME, IN InteractionTime DATETIME, IN OrderNumber VARCHAR(50),
	IN DeviceID SMALLINT, IN UnitModeID SMALLINT, IN TransactionTime DATETIME, IN EffectiveTime DATETIME,
	IN PatientClass VARCHAR(50), IN Location VARCHAR(100), IN UnitModeGroupID INT, OUT InteractionID INT)
BEGIN
	DECLARE guid CHAR(36);
	CALL InsertInteraction(Username, CompanyID, 3, PatientID, CreatedBy, InteractionGUID, LastUpdateTime, InteractionTime, InteractionID, guid);
	INSERT INTO HL7Orders (InteractionID, OrderNumber, DeviceID, UnitModeID, UnitModeGroupID, TransactionTime, EffectiveTime, PatientClass, Location)
		VALUES (InteractionID, OrderNumber, DeviceID, UnitModeID, UnitModeGroupID, TransactionTime, EffectiveTime, PatientClass, Location);
END //

CREATE PROCEDURE GetOrderByInteractionID(IN InteractionID INT)
BEGIN
	SELECT o.* FROM HL7Orders o WHERE o.InteractionID = InteractionID;
END //

CREATE PROCEDURE GetActiveOrderByPatientID(IN PatientID INT)
BEGIN
	SELECT o.InteractionID FROM HL7Orders o JOIN Interactions i ON i.InteractionID = o.InteractionID
		WHERE i.PatientID = PatientID AND o.Active ORDER BY o.InteractionID DESC LIMIT 1;
END //

CREATE PROCEDURE CancelProcedureOrder(IN InteractionID INT)
BEGIN
	UPDATE HL7Orders o SET o.Active = 0 WHERE o.InteractionID = InteractionID;
END //

CREATE PROCEDURE UpdateHL7OrderForPrescription(IN OrderID INT, IN DeviceID SMALLINT, IN UnitModeID SMALLINT, IN CompanyID SMALLINT,
	IN UserName VARCHAR(50))
BEGIN
	UPDATE HL7Orders o JOIN Interactions i ON i.InteractionID = o.InteractionID
		SET o.DeviceID = DeviceID, o.UnitModeID = UnitModeID, i.Username = UserName, i.LastUpdateTime = NOW()
		WHERE o.InteractionID = OrderID AND i.CompanyID = CompanyID;
END //

CREATE PROCEDURE GetPatientIDByInteraction(IN InteractionID INT, OUT PatientID INT)
BEGIN
	SELECT i.PatientID INTO PatientID FROM Interactions i WHERE i.InteractionID = InteractionID;
END //

-- The active order of the interaction's patient.
CREATE PROCEDURE GetOrderInteractionFromInteraction(IN InteractionID INT)
BEGIN
	CALL GetActiveOrderByPatientID((SELECT i.PatientID FROM Interactions i WHERE i.InteractionID = InteractionID));
END //

CREATE PROCEDURE GetPrescriptionForActiveOrderByPatientID(IN PatientID INT)
BEGIN
	SELECT i.InteractionID FROM Interactions i JOIN HL7Queue q ON q.InteractionID = i.InteractionID
		WHERE i.PatientID = PatientID AND i.InteractionTypeID = 2 AND q.Status IN ('Pending', 'Sent')
			AND EXISTS (SELECT 1 FROM HL7Orders o JOIN Interactions oi ON oi.InteractionID = o.InteractionID
				WHERE oi.PatientID = PatientID AND o.Active)
		ORDER BY i.InteractionID DESC LIMIT 1;
END //

CREATE PROCEDURE MarkInteractionAsPending(IN InteractionID INT)
BEGIN
	REPLACE INTO HL7Queue VALUES (InteractionID, 'Pending', NULL);
END //

CREATE PROCEDURE MarkInteractionAsSent(IN InteractionID INT)
BEGIN
	REPLACE INTO HL7Queue VALUES (InteractionID, 'Sent', NULL);
END //

CREATE PROCEDURE InsertHL7Failure(IN InteractionID INT, IN FailureReason VARCHAR(1000))
BEGIN
	REPLACE INTO HL7Queue VALUES (InteractionID, 'Failed', FailureReason);
END //

CREATE PROCEDURE IsHL7PendingByInteractionID(IN InteractionID INT, OUT Pending INT)
BEGIN
	SET Pending = EXISTS (SELECT 1 FROM HL7Queue q WHERE q.InteractionID = InteractionID AND q.Status = 'Pending');
END //

CREATE PROCEDURE GetAllPendingDownloadInteractions()
BEGIN
	SELECT q.InteractionID FROM HL7Queue q JOIN Interactions i ON i.InteractionID = q.InteractionID
		WHERE q.Status = 'Pending' AND i.InteractionTypeID = 1 ORDER BY q.InteractionID;
END //

CREATE PROCEDURE GetAllPendingPrescriptionInteractions()
BEGIN
	SELECT q.InteractionID FROM HL7Queue q JOIN Interactions i ON i.InteractionID = q.InteractionID
		WHERE q.Status = 'Pending' AND i.InteractionTypeID = 2 ORDER BY q.InteractionID;
END //

CREATE PROCEDURE DeletePendingPrescriptionInteractions(IN patientID INT)
BEGIN
	DELETE q, i FROM HL7Queue q JOIN Interactions i ON i.InteractionID = q.InteractionID
		WHERE i.PatientID = patientID AND i.InteractionTypeID = 2 AND q.Status = 'Pending';
END //

CREATE PROCEDURE SaveHL7Settings(IN CompanyID SMALLINT, IN HL7Enabled BOOL, IN ResultsTrigger VARCHAR(50), IN OnlyActiveOrders BOOL,
	IN PollForPrescriptions BOOL, IN PollForComplianceData BOOL, OUT Success TINYINT)
BEGIN
	REPLACE INTO HL7Settings VALUES (CompanyID, HL7Enabled, ResultsTrigger, OnlyActiveOrders, PollForPrescriptions, PollForComplianceData);
	SET Success = ROW_COUNT() > 0;
END //

CREATE PROCEDURE GetHL7Settings(IN CompanyID INT)
BEGIN
	SELECT s.* FROM HL7Settings s WHERE s.CompanyID = CompanyID;
END //

CREATE PROCEDURE DatabaseTableExists(IN tableName VARCHAR(64), OUT databaseTableExists INT)
BEGIN
	SELECT COUNT(*) INTO databaseTableExists FROM information_schema.TABLES t
		WHERE t.TABLE_SCHEMA = DATABASE() AND t.TABLE_NAME = tableName;
END //

CREATE PROCEDURE GetAllOffices(IN Username VARCHAR(50), IN CompanyID SMALLINT)
BEGIN
	SELECT o.OfficeID, o.OfficeName FROM Offices o WHERE o.CompanyID = CompanyID ORDER BY o.OfficeName;
END //

-- The clinicians of the user's company.
CREATE PROCEDURE GetClinicians(IN Username VARCHAR(50))
BEGIN
	SELECT c.ClinicianID, c.FirstName, c.LastName FROM Clinicians c JOIN Users u ON u.CompanyID = c.CompanyID
		WHERE u.Username = Username ORDER BY c.LastName, c.FirstName;
END //

CREATE PROCEDURE GetUserIdByName(IN name VARCHAR(50), OUT UserID INT, OUT CompanyID INT)
BEGIN
	SELECT u.UserID, u.CompanyID INTO UserID, CompanyID FROM Users u WHERE u.Username = name;
END //

-- Creates the person and its user, unless a user has the name already.
CREATE PROCEDURE InsertUserFromProfile(IN Username VARCHAR(50), IN NewUsername VARCHAR(50), IN password BINARY(20),
	IN FirstName VARCHAR(50), IN LastName VARCHAR(50), IN Title VARCHAR(50), IN Email VARCHAR(100), IN OfficeID INT,
	IN Deleted BOOL, IN Locked BOOL, IN companyID INT, OUT userExists TINYINT, OUT PersonID INT)
BEGIN
	SET userExists = EXISTS (SELECT 1 FROM Users u WHERE u.Username = NewUsername);
	IF NOT userExists THEN
		INSERT INTO People (FirstName, LastName, Title, Email, OfficeID) VALUES (FirstName, LastName, Title, Email, OfficeID);
		SET PersonID = LAST_INSERT_ID();
		INSERT INTO Users (Username, Password, PersonID, CompanyID, Deleted, Locked, CreatedBy)
			VALUES (NewUsername, password, PersonID, companyID, Deleted, Locked, Username);
	END IF;
END //

CREATE PROCEDURE AddPersonToRole(IN Username VARCHAR(50), IN PersonID INT, IN roleId INT)
BEGIN
	INSERT INTO PersonRoles VALUES (PersonID, roleId);
END //

DELIMITER ;
