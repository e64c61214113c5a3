INSERT INTO TJob (ID, MasterFilename, MultiPagePreview) VALUES (1, 'page.jpg', 0), (2, 'doc.pdf', 1), (3, 'doc.pdf', 0)
