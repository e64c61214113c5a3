INSERT INTO TJob (ID) VALUES (1), (2);
INSERT INTO TPrintObject (ID, Name, ProofSupplierName, History) VALUES (5, 'Fogra 39', 'O\'Brien', 0), (6, 'Old', 'X', 1);
INSERT INTO TParameterValue (JobID, Name, Value) VALUES
  (1, 'print_proof', '/DEV=OLD/CENT/FILTER=OFF'),
  (1, 'CT60_PRINTER_DEVICE', 'EPSON9900'),
  (1, 'CT60_PROOF_DOC_SCALE_X', '2'), (1, 'CT60_PROOF_DOC_SCALE_Y', '3'),
  (1, 'CT60_PROOF_DOC_ORIENT_MODE', '1'),
  (1, 'CT60_PROOF_LAYOUT_TWOSIDED', '1'), (1, 'CT60_PROOF_LAYOUT_TWOSIDED_OFS_X_ODD', '5'),
  (1, 'CT60_PROOF_FILTER_NOISE_C', '4'),
  (1, 'CT60_PROOF_SEPSELECT', 'cyan, magenta'),
  (1, 'CT60_PROOF_SEQNUM', '4'),
  (1, 'CT60_PROOF_MODIFY_COLOR', 'Cyan=OMIT;PANTONE 185 C="Red", C0M100Y100K0'),
  (2, 'print_proof', '/DEV=X/SCALE=1/TRAFO=(SCALE=(1,1))/VERIFY=(LABEL="a/b")'),
  (2, 'cp_certification_print_object', 'id,5'),
  (2, 'CT60_PROOF_SEPSELECT', 'Off')
