-- Tables and stored procedures of the OTP service (MariaDB).
CREATE TABLE IF NOT EXISTS TPA_ServiceLog (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  RequestUri TEXT,
  RequestMessage TEXT,
  ResMessage TEXT
);

CREATE TABLE IF NOT EXISTS OTPDetails (
  Id INT AUTO_INCREMENT PRIMARY KEY,
  PolicyNumber TEXT,
  MobileNumber VARCHAR(50),
  OTP VARCHAR(6),
  OTPCreationtime DATETIME
);

DELIMITER //
CREATE OR REPLACE PROCEDURE sp_TPA_InsertServiceLog(RequestUri TEXT, RequestMessage TEXT)
BEGIN
  INSERT INTO TPA_ServiceLog (RequestUri, RequestMessage) VALUES (RequestUri, RequestMessage);
  SELECT LAST_INSERT_ID();
END //

CREATE OR REPLACE PROCEDURE SP_UpdateLogs(Id INT, ResMessage TEXT)
BEGIN
  UPDATE TPA_ServiceLog l SET l.ResMessage = ResMessage WHERE l.Id = Id;
END //

CREATE OR REPLACE PROCEDURE InsertOTP(PolicyNumber TEXT, MobileNumber VARCHAR(50), OTP VARCHAR(6), OTPCreationtime DATETIME)
BEGIN
  INSERT INTO OTPDetails (PolicyNumber, MobileNumber, OTP, OTPCreationtime)
  VALUES (PolicyNumber, MobileNumber, OTP, OTPCreationtime);
  SELECT LAST_INSERT_ID();
END //
DELIMITER ;
