/*
 * Converts between the numeric codes stored in the database and the names written to the workflow
 * XML, for parameter base types and for parameter-type attribute types, and reads exported job
 * ticket parameters back into objects. ImportJobTicketParameters collects parameter elements from
 * the document, fills a CT_parametername for those whose scope matches, and turns the typeref
 * basetype name back into its code with ConvertScalarTypeToNum. The number-to-name converters are
 * what ExportHelper calls while writing parametertype, attr and typeref data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Ctw_maintenance
{
    class JobTicketParameterHelper
    {
        /// <summary>
        /// Import into database: part of "workflowtype" data
        /// Generate content of database from workflow DOM's "jobticketparamdefs" element,
        /// rule TYMJobParameterDefinition
        /// </summary>
        public static void ImportJobTicketParameters(XDocument document, Dictionary<string, string> paraDictionary, List<CT_parametername> workFlowParameterList, string scope) 
        {
            // The path is root, then any child, then workflowparameters, then parameter. With the
            // export's layout this reaches the workflowparameters under workflowtype but not the
            // deeper ones inside each workflownode. The query is lazy, so Count() and ElementAt(j)
            // walk it again on every pass of the loop.
            var paraList = document.Root
                            .Elements()
                            .Elements("workflowparameters")
                            .Elements("parameter");

            // The count covers every parameter element found, before the scope filter below.
            Console.WriteLine("Parameter type definitions involved total =" + paraList.Count().ToString());
            // An empty list skips the loop, and the caller's list is left unchanged.
            for (int j = 0; j < paraList.Count(); j++)
            {
                // A new object is made for every element, so each one is added to the list at the
                // end of the loop.
                CT_parametername para = new CT_parametername();
                // Create objects to keep track of parameters input for an object
                // TParameterName and TParameterValue rows can have same name field but scope differ
                var para_node = paraList.ElementAt(j);
                // The export writes scope as global, workflow, local or hotfolder. An element
                // without a scope attribute throws here, because Attribute returns null.
                if (para_node.Attribute("scope").Value == scope)
                {
                    // The export stripped everything from the first @ out of the stored name, so
                    // the workflow suffix is rebuilt here. For example, name Copies with
                    // workflowclass Print gives Copies@Print::. paraDictionary must hold the key
                    // workflowclass, or the lookup throws.
                    para.m_name = para_node.Attribute("name").Value + "@" + paraDictionary["workflowclass"] + "::";
                    para.m_kind = para_node.Attribute("kind").Value;
                    if (HasElement(para_node, "typeref"))
                    {
                        // The export writes both name and basetype on every typeref it creates, so
                        // both attributes are read without null checks.
                        para.m_typeref = para_node.Element("typeref").Attribute("name").Value;
                        // Any basetype name not in the converter's list, the empty string
                        // included, is stored as code 9.
                        para.m_basetype = ConvertScalarTypeToNum(para_node.Element("typeref").Attribute("basetype").Value);
                    }

                    // Decypher rest of scalartype data for a parameter
                    // if value is not null then the node has an value else it is null
                    //Also no matter what is the name of node, the value of attribute null is checked
                    foreach (XElement el in para_node.Elements())
                    {
                        // null scalartype
                        string value = el.Value;
                        // null="true" on an element stores null instead of its text, which would
                        // otherwise be an empty string.
                        if (el.Attribute("null") != null && el.Attribute("null").Value == "true")
                            value = null;

                        // Save node value in object based on the node
                        if (el.Name.ToString() == "options") para.m_Options = value;
                        if (el.Name.ToString() == "defaultvalue") para.m_DefaultValue = value;
                        if (el.Name.ToString() == "description") para.m_Description = value;
                        if (el.Name.ToString() == "accessmoderead") para.m_AccessModeRead = value;
                        if (el.Name.ToString() == "accessmodewrite") para.m_AccessModeWrite = value;
                        if (el.Name.ToString() == "orderofpresentation") para.m_OrderOfPresentation = value;
                        if (el.Name.ToString() == "allowmodcondition") para.m_AllowModCondition = value;
                        if (el.Name.ToString() == "helptext") para.m_HelpText = value;
                    }
                }
                // The object is added whether or not its scope matched. A non-matching element
                // adds an object with no fields filled.
                workFlowParameterList.Add(para);
            }
        }

        /// <summary>
        /// Check if the node has a child element of that name
        /// </summary>
        /// <param name="parentEl"></param>
        /// <param name="elementName"></param>
        /// <returns>True if the element is there or False when there is none</returns>
        private static bool HasElement(XElement parentEl, string elementName)
        {
            // Only the presence of a first child with that name is tested; its content is not
            // checked.
            return parentEl.Element(elementName) != null;
        }

        /// <summary>
        /// Convert string values of certain element into integer values for DB.
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertScalarTypeToNum(string val)
        {
            int basetypeVal;
            // Exact, case-sensitive match. Codes 0 to 8 mirror ConvertNumToScalarType, so a name
            // run through both comes back unchanged.
            switch (val)
            {
                case ("string"):
                    basetypeVal = 0;
                    break;
                case ("integer"):
                    basetypeVal = 1;
                    break;
                case ("float"):
                    basetypeVal = 2;
                    break;
                case ("filename"):
                    basetypeVal = 3;
                    break;
                case ("dir_name"):
                    basetypeVal = 4;
                    break;
                case ("dsn_name"):
                    basetypeVal = 5;
                    break;
                case ("applcall"):
                    basetypeVal = 6;
                    break;
                case ("blobdata"):
                    basetypeVal = 7;
                    break;
                case ("flags"):
                    basetypeVal = 8;
                    break;
                // Any other name, including empty, maps to 9, which ConvertNumToScalarType has no
                // name for.
                default:
                    basetypeVal = 9;
                    break;

            }
           
            // The code is returned as a string because callers work with string values.
            return basetypeVal.ToString();
        }

        /// <summary>
        ///  Convert Num to scalar type
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertNumToScalarType(string val)
        {
            string basetypeVal;
            // The match is on the exact text, so 01 or 1 with a space falls to the default.
            // ExportHelper applies this to TParameterType Value and EmbeddedScalarType as read
            // from the reader.
            switch(val)
            {
                case ("0"):
                    basetypeVal = "string";
                    break;
                case ("1"):
                    basetypeVal = "integer";
                    break;
                case ("2"):
                    basetypeVal = "float";
                    break;
                case ("3"):
                    basetypeVal = "filename";
                    break;
                case ("4"):
                    basetypeVal = "dir_name";
                    break;
                case ("5"):
                    basetypeVal = "dsn_name";
                    break;
                case ("6"):
                    basetypeVal = "applcall";
                    break;
                case ("7"):
                    basetypeVal = "blobdata";
                    break;
                case ("8"):
                    basetypeVal = "flags";
                    break;
                default: 
                    // The empty result for unknown codes lets callers test for it with
                    // string.IsNullOrEmpty. For example, DomAppendJobticketParameter then writes a
                    // typeref only when a type name is present.
                    basetypeVal = "";
                    break;
            }

            return basetypeVal;
        }

        /// <summary>
        /// Convert attribute type name to its number
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertAttrTypeToNum(string val)
        {
            int attrTypevalue;
            // Exact, case-sensitive match; codes 0 to 16 are the inverse of ConvertNumToAttrType.
            switch (val)
            {
                case ("undefined"):
                    attrTypevalue = 0;
                    break;
                case ("scalar_type"):
                    attrTypevalue = 1;
                    break;
                case ("min_value"):
                    attrTypevalue = 2;
                    break;
                case ("max_value"):
                    attrTypevalue = 3;
                    break;
                case ("regex"):
                    attrTypevalue = 4;
                    break;
                case ("min_index"):
                    attrTypevalue = 5;
                    break;
                case ("max_index"):
                    attrTypevalue = 6;
                    break;
                case ("browse_and_call_info"):
                    attrTypevalue = 7;
                    break;
                case ("call_stdin"):
                    attrTypevalue = 8;
                    break;
                case ("call_stdout"):
                    attrTypevalue = 9;
                    break;
                case ("numex"):
                    attrTypevalue = 10;
                    break;
                case ("sql_enum_only"):
                    attrTypevalue = 11;
                    break;
                case ("sql_enum_extra"):
                    attrTypevalue = 12;
                    break;
                case ("help_text"):
                    attrTypevalue = 13;
                    break;
                case ("extern_value_expression"):
                    attrTypevalue = 14;
                    break;
                case ("intern_value_expression"):
                    attrTypevalue = 15;
                    break;
                case ("valid_null_value"):
                    attrTypevalue = 16;
                    break;
                default:
                    // Any other name maps to 17, which ConvertNumToAttrType has no name for.
                    attrTypevalue = 17;
                    break;
            }

            return attrTypevalue.ToString();
        }

        /// <summary>
        /// Convert attribute type number to its name
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public static string ConvertNumToAttrType(string val)
        {
            string attrTypevalue;
            // ExportHelper calls this only for attribute types of 0 or more. It writes negative
            // ones as enum followed by the number and does not convert them.
            switch (val)
            {
                case ("0"):
                    attrTypevalue = "undefined";
                    break;
                case ("1"):
                    attrTypevalue = "scalar_type";
                    break;
                case ("2"):
                    attrTypevalue = "min_value";
                    break;
                case ("3"):
                    attrTypevalue = "max_value";
                    break;
                case ("4"):
                    attrTypevalue = "regex";
                    break;
                case ("5"):
                    attrTypevalue = "min_index";
                    break;
                case ("6"):
                    attrTypevalue = "max_index";
                    break;
                case ("7"):
                    attrTypevalue = "browse_and_call_info";
                    break;
                case ("8"):
                    attrTypevalue = "call_stdin";
                    break;
                case ("9"):
                    attrTypevalue = "call_stdout";
                    break;
                case ("10"):
                    attrTypevalue = "numex";
                    break;
                case ("11"):
                    attrTypevalue = "sql_enum_only";
                    break;
                case ("12"):
                    attrTypevalue = "sql_enum_extra";
                    break;
                case ("13"):
                    attrTypevalue = "help_text";
                    break;
                case ("14"):
                    attrTypevalue = "extern_value_expression";
                    break;
                case ("15"):
                    attrTypevalue = "intern_value_expression";
                    break;
                case ("16"):
                    attrTypevalue = "valid_null_value";
                    break;
                default:
                    // Unlike ConvertNumToScalarType, an unknown code gives null here, not an empty
                    // string.
                    attrTypevalue =null;
                    break;
            }

            return attrTypevalue;
        }
    }
}
