/*
 * Stand-in for the setup part of the MySQL/MariaDB ODBC driver, which no Debian package ships:
 * unixODBC calls its ConfigDSN when a program adds a data source for the driver (add_dsn). It
 * writes the data source with unixODBC's own installer functions; setup.sh builds it and names
 * it in the driver's Setup= line.
 */
#include <odbcinst.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define MAX_PAIRS 64

/* p_attributes: "KEY=VALUE\0KEY=VALUE\0...\0\0" as the program writes them; DSN= names the source. */
BOOL INSTAPI ConfigDSN(HWND p_hwnd, WORD p_request, LPCSTR p_driver, LPCSTR p_attributes)
{
	size_t length = 0;
	char *copy, *pairs[MAX_PAIRS], *dsn = NULL, *pair;
	int count = 0, i;
	BOOL ok;

	while (p_attributes && p_attributes[length]) length += strlen(p_attributes + length) + 1;
	copy = calloc(length + 1, 1);
	if (length) memcpy(copy, p_attributes, length);
	for (pair = copy; *pair && count < MAX_PAIRS; pair += strlen(pair) + 1) {
		if (strncasecmp(pair, "DSN=", 4) == 0) dsn = pair + 4;
		else if (strchr(pair, '=')) pairs[count++] = pair;
	}
	if (dsn == NULL || *dsn == '\0') {
		SQLPostInstallerError(ODBC_ERROR_INVALID_DSN, "No data source name given (DSN=).");
		free(copy);
		return 0;
	}
	ok = SQLWriteDSNToIni(dsn, p_driver);
	for (i = 0; ok && i < count; i++) {
		char *value = strchr(pairs[i], '=');
		*value++ = '\0';
		ok = SQLWritePrivateProfileString(dsn, pairs[i], value, "odbc.ini");
	}
	free(copy);
	return ok;
}
