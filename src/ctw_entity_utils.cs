/*
 * Plain record classes for workflow nodes, applications, application parameters, job status
 * commands, printers, workflow paths and parameter names. Every member is a public string field
 * and no class has logic. Numeric or flag-like values such as seconds, counts, codes or priorities
 * are therefore held as text, and any parsing or checking falls to the code that fills or reads
 * them. Fields left unset stay null.
 */
using CTuner.DB;
using Oris.ColorTunerWeb;

namespace Ctw_maintenance
{
    /// <summary>
    /// Workflow node record: input and temp folders, filename include, exclude and ignore patterns,
    /// timing and task limits, and fields naming a printer and an application.
    /// </summary>
    public class CT_workflownode
    {
        public string m_ID;
        public string m_InternalName;
        public string m_Name;
        public string m_WorkflowTypeID;
        public string m_Description;
        public string m_Options;
        public string m_ReqFileDownloadPriv;
        public string m_HotfolderSpec;
        public string m_InputFolder;
        public string m_TempFolder;
        public string m_FileStabilitySeconds;
        /// <summary>
        /// The three pattern fields are stored apart. How they combine is decided by whatever reads
        /// this record, not here.
        /// </summary>
        public string m_FilenameIgnoreRegex;
        public string m_FilenameIncludeRegex;
        public string m_FilenameExcludeRegex;
        public string m_LinkValidateMilliSeconds;
        public string m_TaskRequireHost;
        public string m_JobTrackingDSN;
        public string m_JobPlanCondition;
        public string m_JobVersionOption;
        public string m_TimerIntervalSeconds;
        public string m_UserTriggerMenuText;
        public string m_MaxTasksTotalCount;
        public string m_NODEID;
        public string m_printerid;
        public string m_application;
        public string m_timeissuedapplication;
        public string m_userissuedapplication;
        public string m_workflownodeid;
    }

    /// <summary>
    /// Application record: program filename, success, failure and warning code lists, priority and
    /// load-balancing settings.
    /// </summary>
    public class CT_application
    {
        public string m_ActionType;
        public string m_ProgFilename;
        public string m_SuccessCodes;
        public string m_FailureCodes;
        public string m_WarningCodes;
        public string m_FilenameExcludeCharSet;
        public string m_Options;
        public string m_Priority;
        public string m_LoadBalanceType;
        public string m_LoadBalanceLimit;
        public string m_LoadLimitOption;
        public string m_Description;
        public string m_MaxTasksTotalCount;
        public string m_NODEID;
        public string m_ARGUMENTTYPE;
    }

    /// <summary>
    /// One application parameter, holding m_applicationid along with its type, value, imported
    /// value and position.
    /// </summary>
    public class CT_applparameter
    {
        public string m_Type;
        public string m_Options;
        public string m_Value;
        public string m_ImportedValue;
        public string m_NODEID;
        public string m_ARGUMENTTYPE;
        public string m_POSITION;
        public string m_applicationid;
    }

    /// <summary>
    /// Job status command record holding m_workflownodeid, an operation, trigger and target object
    /// kinds, a value, a message and extra SQL text.
    /// </summary>
    public class CT_jobstatuscmd
    {
        public string m_Operation;
        public string m_Options;
        public string m_TriggerOnObjectKind;
        public string m_ApplyToObjectKind;
        public string m_Name;
        public string m_Value;
        public string m_Message;
        public string m_ExtraSQL;
        public string m_Comment;
        public string m_NODEID;
        public string m_PROGRAMNAME;
        public string m_PROGRAMSTEP;
        public string m_workflownodeid;
    }

    /// <summary>
    /// Printer record identifying a device by manufacturer, model, kind, device name and display
    /// name.
    /// </summary>
    public class CT_printer
    {
        public string m_Manufacturer;
        public string m_Model;
        public string m_DeviceKind;
        public string m_DeviceName;
        public string m_DisplayName;
        public string m_Capabilities;
        public string m_NODEID;
    }

    /// <summary>
    /// Carries both the mixed-case ...WorkflowNodeID fields and the upper-case ...NODEID fields.
    /// Nothing in this class keeps the two sets in agreement.
    /// </summary>
    public class CT_workflowpath
    {
        public string m_WorkflowNodeID;
        public string m_NextWorkflowNodeID;
        public string m_PathUsage;
        public string m_FileNameRegex;
        public string m_FileOutputFolder;
        public string m_FileOutputName;
        public string m_LoadWorkflowNodeID;
        public string m_LoadBalanceFolder;
        public string m_LinkWorkflowNodeID;
        public string m_LinkOutputFolder;
        public string m_Options;
        public string m_Description;
        public string m_FROMNODEID;
        public string m_TONODEID;
        public string m_LOADNODEID;
        public string m_LINKNODEID;
    }

    /// <summary>
    /// Parameter definition with default value, read and write access modes, presentation order,
    /// help text and type references.
    /// </summary>
    public class CT_parametername
    {
        public string m_Options;
        public string m_DefaultValue;
        public string m_Description;
        public string m_AccessModeRead;
        public string m_AccessModeWrite;
        public string m_OrderOfPresentation;
        public string m_AllowModCondition;
        public string m_HelpText;
        public string m_name;
        public string m_kind;
        public string m_typeref;
        public string m_basetype;
        public string m_tparametertype_id;
    }
}
