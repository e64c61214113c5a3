INSERT INTO TPrinter (ID, Manufacturer, Model, DeviceKind, DeviceName, DisplayName, Capabilities) VALUES
  (7, 'Acme', 'P100', 'inkjet', 'acme1', 'Acme proofer', 'color');
INSERT INTO TApplication (ID, ActionType, ProgFilename, SuccessCodes, Options, Priority, Description) VALUES
  (11, 'exec', 'rip.exe', '0', 'opt', 5, 'the rip');
INSERT INTO TApplParameter (ApplicationID, Type, Options, Value, ImportedValue) VALUES
  (11, 'const', '', '-in', ''), (11, 'var', '', '  %file%  ', '');
INSERT INTO TWorkflowType (ID, InternalName, Name, Description, WorkflowClass, Options, JobTrackingDSN, MaxServerHog) VALUES
  (1, 'PROOFQ', 'Proof queue', 'a queue', 'ProofClass', '3', NULL, 2);
INSERT INTO TWorkflowNode (ID, WorkflowTypeID, InternalName, Name, PrinterID, ApplicationID, FileStabilitySeconds) VALUES
  (21, 1, 'INPUT', 'Input', NULL, 11, 5), (22, 1, 'PROOF', 'Proof display', 7, NULL, 0);
INSERT INTO TJobStatusCmd (WorkflowNodeID, ProgramName, ProgramStep, Operation, Name, Value) VALUES
  (21, 'onstart', '1', 'set', 'status', 'running'), (22, 'onend', '1', 'set', 'status', 'done');
INSERT INTO TWorkflowPath (WorkflowNodeID, NextWorkflowNodeID, PathUsage, Description) VALUES
  (21, 22, 'success', 'to proof'), (22, 0, 'error', 'failed');
INSERT INTO TParameterType (ID, AttributeType, Value, Description) VALUES
  (31, 1, '1', 'copies_type'), (31, 2, '1', ''), (31, 3, '99', '');
INSERT INTO TParameterName (Kind, Name, TParameterType_ID, DefaultValue, Description, OrderOfPresentation) VALUES
  ('job', 'copies@ProofClass::', 31, '1', 'number of copies', 1);
INSERT INTO TUserGroup (ID, Name, InternalName) VALUES (1, 'Access Proof queue', 'PROOFQ');
UPDATE TWorkflowType SET AllowUserGroupID = 1 WHERE ID = 1;
INSERT INTO TWorkflowType (ID, InternalName, Name, WorkflowClass, MaxServerHog) VALUES (50, 'REF', 'Reference', 'RefClass', 1);
INSERT INTO TWorkflowNode (ID, WorkflowTypeID, InternalName, Name, Description) VALUES
  (51, 50, 'INPUT', 'Ref input', 'new input'), (52, 50, 'PROOF', 'Ref proof', 'new proof'), (53, 50, 'CHECK', 'Ref check', 'added');
INSERT INTO TJobStatusCmd (WorkflowNodeID, ProgramName, ProgramStep, Operation) VALUES (53, 'oncheck', '1', 'set');
INSERT INTO TWorkflowPath (WorkflowNodeID, NextWorkflowNodeID, PathUsage) VALUES (51, 53, 'success'), (53, 52, 'success');
INSERT INTO TParameterName (Kind, Name, DefaultValue) VALUES ('job', 'speed@RefClass::', '3');
