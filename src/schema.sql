CREATE MASTER KEY ENCRYPTION BY PASSWORD = 'Mideno-master-key-1';
GO
CREATE CERTIFICATE PasswordFieldCertificate WITH SUBJECT = 'Phone numbers';
GO
CREATE SYMMETRIC KEY PasswordFieldSymmetricKey WITH ALGORITHM = AES_256 ENCRYPTION BY CERTIFICATE PasswordFieldCertificate;
GO
CREATE TABLE dbo.MIDENO_BlockNoList (id int IDENTITY(1,1) PRIMARY KEY, phoneNumber varbinary(256));
CREATE TABLE dbo.MIDENO_Whitelist (id int IDENTITY(1,1) PRIMARY KEY, Msisdn varbinary(256));
CREATE TABLE dbo.MIDENO_BulkLog_Daily (id int IDENTITY(1,1) PRIMARY KEY, deptCode varchar(50), campaignCode varchar(50),
    msisdn varbinary(256), keyid varchar(50), MTMessage nvarchar(1000), Priority varchar(9), type varchar(9), userid nvarchar(50),
    password varbinary(256), status varchar(9), isSystem bit, adHocUserID varchar(50), groupID varchar(50), mtid varchar(50),
    TelcoId varchar(9), SmsCount varchar(9), IntOp varchar(9), currency varchar(9), price money, countryid int);
CREATE TABLE dbo.MIDENO_ExceptionLogBulk (id int IDENTITY(1,1) PRIMARY KEY, msisdn varbinary(256), campaignCode varchar(50),
    errorcode varchar(9), shortcode varchar(20), keyword varchar(50), deptCode varchar(50));
CREATE TABLE dbo.MIDENO_Broadcast (id int IDENTITY(1,1) PRIMARY KEY, message nvarchar(1000), broadcastTime datetime, isCritical bit);
GO
CREATE PROCEDURE dbo.GetBroadcastNow @isCritical bit
AS
SELECT * FROM dbo.MIDENO_Broadcast WHERE isCritical = @isCritical AND DATEDIFF(minute, broadcastTime, GETDATE()) = 0;
GO
