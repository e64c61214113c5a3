/*
 * Turns the error text collected during an import or upgrade into a status code: 0 when nothing
 * was recorded, 1 otherwise. On a failed import it first runs the recorded rollback statements
 * through the database interface, then prints the errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ctw_maintenance
{
    public class Exceptionhelper
    {
        public int HandleImportException(
            StringBuilder errorMsg,
            Dictionary<string, string> rollbackQueryDict,
            CtwMaintenanceDbInterface ctwMaintenanceDbInterface,
            string p_updated_name)
        {
            // UTF-8 output lets workflow names with non-ASCII characters print as written.
            Console.OutputEncoding = Encoding.UTF8;
            if (errorMsg.Length <= 0)
            {
                Console.WriteLine("Workflow " + '"' + p_updated_name + '"' + " imported.");
                return 0;
            }
            else
            {
                if (rollbackQueryDict.Count > 0)
                {
                    // Undone in reverse, so a row inserted under a freed name is deleted before the
                    // renamed original takes that name back.
                    foreach (KeyValuePair<string, string> para in rollbackQueryDict.Reverse())
                    {
                        ctwMaintenanceDbInterface.ExecuteNonQuery(para.Value);
                    }
                }

                Console.WriteLine(errorMsg.ToString());       
                return 1;
            }
        }

        /// <summary>
        /// Same 0/1 mapping as the import path, without printing anything or rolling anything back.
        /// </summary>
        public static int HandleUpgradeException(
            StringBuilder errorMsg)
        {
            if (errorMsg.Length <= 0)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }
    }
}
