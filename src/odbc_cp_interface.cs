using System;
using System.Text;
using System.Runtime.InteropServices;

namespace Ctw_maintenance {
	public class Odbc_cp_interface {
		/// <summary>
		/// Specifies a request flag, denoting a possible system interaction.
		/// </summary>
		enum Request_flags : int {
			ODBC_ADD_DSN = 1,				// Add user DSN
			ODBC_CONFIG_DSN = 2,			// Configure (edit) user DSN
			ODBC_REMOVE_DSN = 3,			// Remove user DSN
			ODBC_ADD_SYS_DSN = 4,			// Add System DSN
			ODBC_CONFIG_SYS_DSN = 5,		// Edit SystemDSN
			ODBC_REMOVE_SYS_DSN = 6,		// Remove System DSN
			ODBC_REMOVE_DEFAULT_DSN = 7,	// Remove Default DSN
		}
		

		public enum SQL_INSTALLER_ERROR_CODE:uint {
			ODBC_ERROR_GENERAL_ERR = 1,
			ODBC_ERROR_INVALID_BUFF_LEN = 2,
			ODBC_ERROR_INVALID_HWND = 3,
			ODBC_ERROR_INVALID_STR = 4,
			ODBC_ERROR_INVALID_REQUEST_TYPE = 5,
			ODBC_ERROR_COMPONENT_NOT_FOUND = 6,
			ODBC_ERROR_INVALID_NAME = 7,
			ODBC_ERROR_INVALID_KEYWORD_VALUE = 8,
			ODBC_ERROR_INVALID_DSN = 9,
			ODBC_ERROR_INVALID_INF = 10,
			ODBC_ERROR_REQUEST_FAILED = 11,
			ODBC_ERROR_INVALID_PATH = 12,
			ODBC_ERROR_LOAD_LIB_FAILED = 13,
			ODBC_ERROR_INVALID_PARAM_SEQUENCE = 14,
			ODBC_ERROR_INVALID_LOG_FILE = 15,
			ODBC_ERROR_USER_CANCELED = 16,
			ODBC_ERROR_USAGE_UPDATE_FAILED = 17,
			ODBC_ERROR_CREATE_DSN_FAILED = 18,
			ODBC_ERROR_WRITING_SYSINFO_FAILED = 19,
			ODBC_ERROR_REMOVE_DSN_FAILED = 20,
			ODBC_ERROR_OUT_OF_MEM = 21,
			ODBC_ERROR_OUTPUT_STRING_TRUNCATED = 22,
			ODBC_ERROR_NOTRANINFO = 23
		}
		
		[DllImport("ODBCCP32.DLL", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern bool SQLConfigDataSourceW(UInt32 hwndParent, Request_flags fRequest, string lpszDriver, string lpszAttributes);
		
		enum SQL_RETURN_CODE : short {
			SQL_ERROR = -1,
			SQL_INVALID_HANDLE = -2,
			SQL_SUCCESS = 0,
			SQL_SUCCESS_WITH_INFO = 1,
			SQL_STILL_EXECUTING = 2,
			SQL_NEED_DATA = 99,
			SQL_NO_DATA = 100
		}
		
		[DllImport("ODBCCP32.DLL", SetLastError=false, CharSet = CharSet.Auto)]
		static extern SQL_RETURN_CODE SQLInstallerError (int iError, ref SQL_INSTALLER_ERROR_CODE pfErrorCode, StringBuilder lpszErrorMsg, int cbErrorMsgMax, ref int pcbErrorMsg);
		
		// Return value
		// True if successful, false if not. Call SQLInstallerError to get an error code.
		
		public static bool add_system_dsn(string p_dsn_name, string p_description, string p_db_server, string p_db_server_port, string p_database_name, string p_user_name,  string p_user_password, out string p_error_msg) {
			p_error_msg = null;
			
			uint hwndParent = 0;
			Request_flags request = Request_flags.ODBC_ADD_SYS_DSN;
			string driver = "MySQL ODBC 5.1 Driver";
			
			// Each keyword=value pair ends with '\0' and the list ends with an extra '\0', giving
			// the double-null-terminated attribute list this call expects, so a value may hold ';'.
			string attributes = "DSN=" + p_dsn_name + "\0" +
				"DESCRIPTION=" + p_description + "\0" +
				"SERVER=" + p_db_server + "\0" +
				"PORT=" + p_db_server_port + "\0" +
				"DATABASE=" + p_database_name + "\0" +
				"USER=" + p_user_name + "\0" +
				"PWD=" + p_user_password + "\0" +
				"OPTION=268697618\0\0";
			
			// SQLConfigDataSourceW returns false on any failure; the detail is only available
			// afterwards through SQLInstallerError, so no other installer call may come between
			// the two.
			bool result = SQLConfigDataSourceW(hwndParent, request, driver, attributes); 
			
			if (result == false) {		// failure
				// get the error message
				SQL_INSTALLER_ERROR_CODE error_code = 0;
				// 512 characters is the largest message read; a longer one comes back truncated,
				// and its full length is reported in output_length.
				StringBuilder buffer = new StringBuilder(512);
				int output_length_max = buffer.Capacity;
				int output_length = 0;
				
				// use index 1 to get more data from a previous SQLConfigDataSource call.
				SQLInstallerError (1, ref error_code, buffer, output_length_max, ref output_length);
				// The return code of SQLInstallerError is ignored, so p_error_msg may be empty
				// even when the DSN was not created.
				p_error_msg = buffer.ToString();
			}
			
			return result;
		} // add_system_dsn
	
	
	} // Odbc_cp_interface class
} // end of Ctw_maintenance namespace
