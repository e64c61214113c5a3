INSERT INTO TJob (ID, MasterFilename) VALUES (1, 'page.jpg'), (2, 'other.jpg');
INSERT INTO TParameterValue (JobID, Name, Value) VALUES
  (1, 'mail_sender_addr', 'ticket@example.org'), (1, 'mail_sender_name', 'Proof <server> room'),
  (1, 'mail_smtp_server', 'ticket.invalid'), (1, 'mail_smtp_port', '1');
INSERT INTO TSystemParameter (Name, Value) VALUES
  ('SYSTEM_EMAIL_ADDRESS', 'system@example.org'), ('SYSTEM_SMTP_SERVERNAME', '127.0.0.1'),
  ('SYSTEM_SMTP_SERVERPORT', '2525')
