-- Tables and columns of the server database that ctw_maintenance and its stand-ins read and write.
-- The server runs without strict SQL mode and with lower_case_table_names=1 (the given SQL spells
-- table names in several cases).

CREATE TABLE TUserGroup (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255),
  InternalName VARCHAR(255),
  Description TEXT,
  CreateTime DATETIME, CreateUserID INT, ModifyTime DATETIME, ModifyUserID INT,
  UNIQUE KEY (InternalName)
);

CREATE TABLE TWorkflowType (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  InternalName VARCHAR(255),
  Name VARCHAR(255),
  Description TEXT,
  WorkflowClass VARCHAR(255),
  TaskRequireHost VARCHAR(255),
  Options VARCHAR(255),
  JobTrackingDSN VARCHAR(255),
  WorkflowStartNodeID INT,
  Delete_Success_AfterSeconds INT,
  Delete_Error_AfterSeconds INT,
  MaxTasksTotalCount INT UNSIGNED,
  MaxTasksPerJobCount INT UNSIGNED,
  MaxServerHog INT UNSIGNED,
  AllowUserGroupID INT,
  CreateTime DATETIME
);

CREATE TABLE TWorkflowNode (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  WorkflowTypeID INT,
  InternalName VARCHAR(255),
  Name VARCHAR(255),
  PrinterID INT,
  Description TEXT,
  Options VARCHAR(255),
  ReqFileDownloadPriv VARCHAR(255),
  HotfolderSpec VARCHAR(255),
  InputFolder VARCHAR(255),
  TempFolder VARCHAR(255),
  FileStabilitySeconds INT,
  FilenameIgnoreRegex VARCHAR(255),
  FilenameIncludeRegex VARCHAR(255),
  FilenameExcludeRegex VARCHAR(255),
  LinkValidateMilliSeconds INT,
  TaskRequireHost VARCHAR(255),
  JobTrackingDSN VARCHAR(255),
  JobPlanCondition TEXT,
  JobVersionOption VARCHAR(255),
  ApplicationID INT,
  TimeIssuedApplicationID INT,
  UserIssuedApplicationID INT,
  TimerIntervalSeconds INT,
  UserTriggerMenuText VARCHAR(255),
  MaxTasksTotalCount INT UNSIGNED,
  CreateTime DATETIME, CreateUserID INT, ModifyTime DATETIME, ModifyUserID INT,
  UNIQUE KEY (WorkflowTypeID, InternalName)
);

CREATE TABLE TWorkflowPath (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  WorkflowNodeID INT,
  NextWorkflowNodeID INT,
  PathUsage VARCHAR(255),
  FileNameRegex VARCHAR(255),
  FileOutputFolder VARCHAR(255),
  FileOutputName VARCHAR(255),
  LoadWorkflowNodeID INT,
  LoadBalanceFolder VARCHAR(255),
  LinkWorkflowNodeID INT,
  LinkOutputFolder VARCHAR(255),
  Options VARCHAR(255),
  Description TEXT,
  CreateTime DATETIME, CreateUserID INT, ModifyTime DATETIME, ModifyUserID INT
);

CREATE TABLE TApplication (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ActionType VARCHAR(255),
  ProgFilename VARCHAR(255),
  SuccessCodes VARCHAR(255),
  FailureCodes VARCHAR(255),
  WarningCodes VARCHAR(255),
  FilenameExcludeCharSet VARCHAR(255),
  Options VARCHAR(255),
  Priority INT,
  LoadBalanceType VARCHAR(255),
  LoadBalanceLimit INT,
  LoadLimitOption VARCHAR(255),
  Description TEXT,
  MaxTasksTotalCount INT UNSIGNED,
  CreateTime DATETIME
);

CREATE TABLE TApplParameter (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  ApplicationID INT,
  Type VARCHAR(255),
  Options VARCHAR(255),
  Value TEXT,
  ImportedValue TEXT
);

CREATE TABLE TJobStatusCmd (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  WorkflowNodeID INT,
  ProgramName VARCHAR(255),
  ProgramStep VARCHAR(255),
  Operation VARCHAR(255),
  Options VARCHAR(255),
  TriggerOnObjectKind VARCHAR(255),
  ApplyToObjectKind VARCHAR(255),
  Name VARCHAR(255),
  Value TEXT,
  Message TEXT,
  ExtraSQL TEXT,
  Comment TEXT,
  ModifyTime DATETIME, ModifyUserID INT
);

CREATE TABLE TPrinter (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Manufacturer VARCHAR(255),
  Model VARCHAR(255),
  DeviceKind VARCHAR(255),
  DeviceName VARCHAR(255),
  DisplayName VARCHAR(255),
  Capabilities TEXT
);

-- A parameter type is several rows under one ID: AttributeType 1 holds its name (Description)
-- and base type (Value); other attribute types hold its limits, enum entries and so on.
CREATE TABLE TParameterType (
  ID INT,
  AttributeType INT,
  Value TEXT,
  Description TEXT,
  EmbeddedScalarType INT,
  EmbeddedBrowseInfo TEXT,
  KEY (ID)
);

CREATE TABLE TParameterName (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Kind VARCHAR(64),
  Name VARCHAR(255),
  TParameterType_ID INT,
  Options VARCHAR(255),
  DefaultValue TEXT,
  Description TEXT,
  AccessModeRead VARCHAR(64),
  AccessModeWrite VARCHAR(64),
  OrderOfPresentation INT,
  AllowModCondition TEXT,
  HelpText TEXT,
  UNIQUE KEY (Kind, Name)
);

-- A job, the file name of its master file, and whether its previews are made (multi-page: one
-- per page of a PDF).
CREATE TABLE TJob (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  WorkflowTypeID INT,
  MasterFilename VARCHAR(255),
  AutomaticPreview TINYINT DEFAULT 1,
  MultiPagePreview TINYINT DEFAULT 0
);

-- The job ticket values of a job.
CREATE TABLE TParameterValue (
  JobID INT,
  Name VARCHAR(255),
  Value TEXT,
  PRIMARY KEY (JobID, Name)
);

CREATE TABLE TJobFlag (
  JobID INT,
  Name VARCHAR(255),
  Value VARCHAR(255),
  PRIMARY KEY (JobID, Name)
);

CREATE TABLE TSystemParameter (
  Name VARCHAR(255) PRIMARY KEY,
  Value TEXT
);

-- The files of a job, by full name as the program spells it.
CREATE TABLE TFile (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  JobID INT,
  Name VARCHAR(700),
  ModDetectTime DATETIME,
  UNIQUE KEY (Name)
);

-- File details by page, one row a detail.
CREATE TABLE TFileAttribData (
  FileID INT,
  Page INT,
  Name VARCHAR(64),
  Value TEXT,
  ModifyTime DATETIME,
  PRIMARY KEY (FileID, Page, Name)
);

CREATE TABLE TFilePreview (
  FileID INT,
  Page INT,
  SizeX INT,
  SizeY INT,
  Data LONGBLOB,
  PreviewTime DATETIME,
  PRIMARY KEY (FileID, Page)
);

CREATE TABLE TFileColorSeparation (
  FileID INT,
  Page INT,
  SeparationName VARCHAR(255),
  SeparationVisual VARCHAR(255),
  PRIMARY KEY (FileID, Page, SeparationName)
);

CREATE TABLE TPrintObject (
  ID INT AUTO_INCREMENT PRIMARY KEY,
  Name VARCHAR(255),
  ProofSupplierName VARCHAR(255),
  History INT DEFAULT 0
);
