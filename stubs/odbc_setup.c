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

/* p_attributes: "KEY=VALUE;KEY=VALUE;...;" as the program writes them; DSN= names the source. */
BOOL INSTAPI ConfigDSN(HWND p_hwnd, WORD p_request, LPCSTR p_driver, LPCSTR p_attributes)
{
	char *copy = strdup(p_attributes ? p_attributes : "");
	char *pairs[MAX_PAIRS], *dsn = NULL, *save = NULL, *pair;
	int count = 0, i;
	BOOL ok;

	for (pair = strtok_r(copy, ";", &save); pair && count < MAX_PAIRS; pair = strtok_r(NULL, ";", &save)) {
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
