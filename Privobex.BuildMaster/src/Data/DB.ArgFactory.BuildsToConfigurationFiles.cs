/*
 * Turns typed C# arguments into ordered arrays of GenericDbParameter objects, one factory method
 * per database command, for the Context class that this private nested ArgFactory belongs to. Each
 * method wraps every argument in a parameter with an @-prefixed name, a DbType, a size, a
 * direction and the value, then returns the array without touching any connection. The methods
 * therefore share no state and can be called in any order. Most parameters are Input. Ids and
 * indicators the command can send back are marked InputOutput, and the two enumerable arguments
 * use a shorter constructor. No argument is checked or converted here, so nulls and out-of-range
 * values pass straight through.
 */
namespace Privobex.BuildMaster.Data
{
    using System.Collections.Generic; 
    using System; 
    using System.Data; 
    using Microsoft.Data.SqlClient; 
    using Privobex.BuildMaster; 
    using Privobex.BuildMaster.Data; 
    using Privobex.Data; 
    
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Pairs a build id with an XML configuration document. The XML travels as a string
                /// typed DbType.Xml with size -1, the same size argument given to the Int32 id, so
                /// this method sets no length for either.
                /// </summary>
                public static GenericDbParameter[] Builds_SetBuildConfig(int? Build_Id, string Build_Configuration)
                {
                    // Each entry passes the parameter name with its @ prefix, a DbType, a size, a
                    // direction and the value, in that argument order; the same shape repeats in
                    // every method below.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                        , new GenericDbParameter("@Build_Configuration", DbType.Xml, -1, ParameterDirection.Input, Build_Configuration)
                    };
                }
                
                /// <summary>
                /// Build_Number is declared AnsiString with length 50, the same width it has in
                /// Builds_UpdateBuild and BuildTestResults_GetTestGroupResultsForApplication, so
                /// changing one length means checking the others.
                /// </summary>
                public static GenericDbParameter[] Builds_SetBuildNumber(int? Build_Id, string Build_Number)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                        , new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number)
                    };
                }
                
                /// <summary>
                /// The CI project name is limited to 50 ANSI characters, while the CI build id is a
                /// string of up to 255, the same width CIServerBuilds_GetBuild uses; the CI build
                /// id is text, not an int.
                /// </summary>
                public static GenericDbParameter[] Builds_SetCIInfo(int? Build_Id, string CIProject_Name, string CIBuild_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                        , new GenericDbParameter("@CIProject_Name", DbType.AnsiString, 50, ParameterDirection.Input, CIProject_Name)
                        , new GenericDbParameter("@CIBuild_Id", DbType.AnsiString, 255, ParameterDirection.Input, CIBuild_Id)
                    };
                }
                
                /// <summary>
                /// Only the repository name is sent with the build id; a null name is passed
                /// through as the parameter value unchanged.
                /// </summary>
                public static GenericDbParameter[] Builds_SetDockerInfo(int? Build_Id, string DockerRepository_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                        , new GenericDbParameter("@DockerRepository_Name", DbType.AnsiString, 50, ParameterDirection.Input, DockerRepository_Name)
                    };
                }
                
                /// <summary>
                /// The commit hash arrives as raw bytes and is declared Binary with length 20, so
                /// it travels as binary data rather than as hex text. The branch name allows 255
                /// ANSI characters and the repository name 50.
                /// </summary>
                public static GenericDbParameter[] Builds_SetGitInfo(int? Build_Id, string GitRepository_Name, string GitBranch_Name, byte[] GitCommit_Hash)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                        , new GenericDbParameter("@GitRepository_Name", DbType.AnsiString, 50, ParameterDirection.Input, GitRepository_Name)
                        , new GenericDbParameter("@GitBranch_Name", DbType.AnsiString, 255, ParameterDirection.Input, GitBranch_Name)
                        , new GenericDbParameter("@GitCommit_Hash", DbType.Binary, 20, ParameterDirection.Input, GitCommit_Hash)
                    };
                }
                
                /// <summary>
                /// Sends four build fields in one call. Build_Number keeps its 50-character width,
                /// Release_Id is a nullable int, and Pipeline_Name is declared with length 100,
                /// wider than the 50 used for Pipeline_Name in the calendar deployment queries.
                /// </summary>
                public static GenericDbParameter[] Builds_UpdateBuild(int? Build_Id, string Build_Number, int? Release_Id, string Pipeline_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id)
                        , new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number)
                        , new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id)
                        , new GenericDbParameter("@Pipeline_Name", DbType.AnsiString, 100, ParameterDirection.Input, Pipeline_Name)
                    };
                }
                
                /// <summary>
                /// Takes no arguments and returns an empty array rather than null, as every
                /// parameterless method in this class does.
                /// </summary>
                public static GenericDbParameter[] BuildTestResults_GetAllGroups()
                {
                    return new GenericDbParameter[]
                    {
                    };
                }
                
                /// <summary>
                /// Only Application_Id is required by the signature; the other four default to
                /// null, and those nulls are still sent rather than left out, so the array always
                /// has five entries. Group_Name is a Unicode String of length 255 here, whereas the
                /// other test-result methods declare it AnsiString of length 50.
                /// </summary>
                public static GenericDbParameter[] BuildTestResults_GetTestGroupResultsForApplication(int? Application_Id, string Release_Number = null, string Build_Number = null, string Group_Name = null, int? Row_Count = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                        , new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number)
                        , new GenericDbParameter("@Build_Number", DbType.AnsiString, 50, ParameterDirection.Input, Build_Number)
                        , new GenericDbParameter("@Group_Name", DbType.String, 255, ParameterDirection.Input, Group_Name)
                        , new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, Row_Count)
                    };
                }
                
                /// <summary>
                /// Every argument is required in the signature, though each may be null.
                /// TestStatus_Code is a single fixed-length ANSI character, and Row_Count is passed
                /// as is, with no default or bound applied in this method.
                /// </summary>
                public static GenericDbParameter[] BuildTestResults_GetTestHistory(string Test_Name, string Group_Name, int? Application_Id, string TestStatus_Code, int? Row_Count)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Test_Name", DbType.AnsiString, 255, ParameterDirection.Input, Test_Name)
                        , new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, Group_Name)
                        , new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                        , new GenericDbParameter("@TestStatus_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, TestStatus_Code)
                        , new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, Row_Count)
                    };
                }
                
                /// <summary>
                /// Packs an execution id, a group name of up to 50 ANSI characters and a test
                /// sequence number into three Input parameters, in that order.
                /// </summary>
                public static GenericDbParameter[] BuildTestResults_GetTestLog(int? Execution_Id, string Group_Name, int? Test_Sequence)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                        , new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, Group_Name)
                        , new GenericDbParameter("@Test_Sequence", DbType.Int32, -1, ParameterDirection.Input, Test_Sequence)
                    };
                }
                
                /// <summary>
                /// Group_Name defaults to null, and that null is still included as the second
                /// parameter, so the array has two entries whether or not a group is given.
                /// </summary>
                public static GenericDbParameter[] BuildTestResults_GetTestResults(int? Execution_Id, string Group_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                        , new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, Group_Name)
                    };
                }
                
                /// <summary>
                /// The results collection goes through the two-argument GenericDbParameter
                /// constructor, which receives only a name and the enumerable, with no DbType, size
                /// or direction given here; this method does not enumerate the collection.
                /// </summary>
                public static GenericDbParameter[] BuildTestResults_RecordTestResults(int? Execution_Id, System.Collections.IEnumerable UnitTestResults_Table)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                        , new GenericDbParameter("@UnitTestResults_Table", UnitTestResults_Table)
                    };
                }
                
                /// <summary>
                /// Calendar_Id is last in the signature because C# requires optional parameters
                /// after required ones. It is the only InputOutput parameter, so it can be sent as
                /// null and still carry a value back from the command. Calendar_Name and
                /// Principal_Name are Unicode, while CalendarType_Code is one ANSI character.
                /// </summary>
                public static GenericDbParameter[] Calendars_CreateOrUpdateCalendar(string Calendar_Name, string CalendarType_Code, string Principal_Name, int? Calendar_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Name", DbType.String, 50, ParameterDirection.Input, Calendar_Name)
                        , new GenericDbParameter("@CalendarType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, CalendarType_Code)
                        , new GenericDbParameter("@Principal_Name", DbType.String, 100, ParameterDirection.Input, Principal_Name)
                        , new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Calendar_Id)
                    };
                }
                
                /// <summary>
                /// Wraps one nullable calendar id as a single Input parameter; a null id is passed
                /// on unchanged.
                /// </summary>
                public static GenericDbParameter[] Calendars_DeleteCalendar(int? Calendar_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                    };
                }
                
                public static GenericDbParameter[] Calendars_DeleteCalendarView(int? CalendarView_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@CalendarView_Id", DbType.Int32, -1, ParameterDirection.Input, CalendarView_Id)
                    };
                }
                
                public static GenericDbParameter[] Calendars_GetCalendar(int? Calendar_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                    };
                }
                
                /// <summary>
                /// Returns an empty array, exactly as Calendars26_GetCalendars does.
                /// </summary>
                public static GenericDbParameter[] Calendars_GetCalendars()
                {
                    return new GenericDbParameter[]
                    {
                    };
                }
                
                public static GenericDbParameter[] Calendars_GetCalendarViews(int? Calendar_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                    };
                }
                
                /// <summary>
                /// ExecutionRunState_Code, Start_Date and End_Date are required in the signature,
                /// and the four filters after them default to null; all seven are always sent, in
                /// declaration order. The dates use DbType.DateTime, and the nullable DateTime
                /// values are passed without any conversion in this method.
                /// </summary>
                public static GenericDbParameter[] Calendars_GetDeployments(string ExecutionRunState_Code, DateTime? Start_Date, DateTime? End_Date, int? Application_Id = null, int? Environment_Id = null, string Pipeline_Name = null, string PipelineStage_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ExecutionRunState_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ExecutionRunState_Code)
                        , new GenericDbParameter("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date)
                        , new GenericDbParameter("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, End_Date)
                        , new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                        , new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                        , new GenericDbParameter("@Pipeline_Name", DbType.AnsiString, 50, ParameterDirection.Input, Pipeline_Name)
                        , new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, PipelineStage_Name)
                    };
                }
                
                /// <summary>
                /// Mirrors Calendars_GetDeployments without the run-state code: six parameters, the
                /// two dates first and four optional filters defaulting to null, with both name
                /// filters limited to 50 ANSI characters.
                /// </summary>
                public static GenericDbParameter[] Calendars_GetReleaseTargetDates(DateTime? Start_Date, DateTime? End_Date, int? Application_Id = null, int? Environment_Id = null, string Pipeline_Name = null, string PipelineStage_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date)
                        , new GenericDbParameter("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, End_Date)
                        , new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                        , new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                        , new GenericDbParameter("@Pipeline_Name", DbType.AnsiString, 50, ParameterDirection.Input, Pipeline_Name)
                        , new GenericDbParameter("@PipelineStage_Name", DbType.AnsiString, 50, ParameterDirection.Input, PipelineStage_Name)
                    };
                }
                
                /// <summary>
                /// Replaces the separate type code and principal name of
                /// Calendars_CreateOrUpdateCalendar with one XML configuration string; Calendar_Id
                /// is again an optional InputOutput parameter placed last.
                /// </summary>
                public static GenericDbParameter[] Calendars26_CreateOrUpdateCalendar(string Calendar_Name, string Calendar_Configuration, int? Calendar_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Name", DbType.String, 50, ParameterDirection.Input, Calendar_Name)
                        , new GenericDbParameter("@Calendar_Configuration", DbType.Xml, -1, ParameterDirection.Input, Calendar_Configuration)
                        , new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Calendar_Id)
                    };
                }
                
                public static GenericDbParameter[] Calendars26_DeleteCalendar(int? Calendar_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                    };
                }
                
                public static GenericDbParameter[] Calendars26_GetCalendar(int? Calendar_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                    };
                }
                
                /// <summary>
                /// Returns an empty array, matching Calendars_GetCalendars.
                /// </summary>
                public static GenericDbParameter[] Calendars26_GetCalendars()
                {
                    return new GenericDbParameter[]
                    {
                    };
                }
                
                /// <summary>
                /// Takes a calendar id and a date range as three Input parameters. The bounds are
                /// not compared here, so a start date later than the end date reaches the command
                /// as given.
                /// </summary>
                public static GenericDbParameter[] Calendars26_GetReleaseTargetDates(int? Calendar_Id, DateTime? Start_Date, DateTime? End_Date)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                        , new GenericDbParameter("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date)
                        , new GenericDbParameter("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, End_Date)
                    };
                }
                
                /// <summary>
                /// Same three parameters, in the same order and with the same types, as
                /// Calendars26_GetReleaseTargetDates.
                /// </summary>
                public static GenericDbParameter[] Calendars26_GetScheduledPromotions(int? Calendar_Id, DateTime? Start_Date, DateTime? End_Date)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                        , new GenericDbParameter("@Start_Date", DbType.DateTime, -1, ParameterDirection.Input, Start_Date)
                        , new GenericDbParameter("@End_Date", DbType.DateTime, -1, ParameterDirection.Input, End_Date)
                    };
                }
                
                /// <summary>
                /// Takes the calendar id as plain Input and the view's own id as an optional
                /// InputOutput parameter at the end, with the view definition passed as XML text.
                /// </summary>
                public static GenericDbParameter[] CalendarViews_CreateOrUpdateCalendarView(int? Calendar_Id, string CalendarView_Configuration, int? CalendarView_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Calendar_Id", DbType.Int32, -1, ParameterDirection.Input, Calendar_Id)
                        , new GenericDbParameter("@CalendarView_Configuration", DbType.Xml, -1, ParameterDirection.Input, CalendarView_Configuration)
                        , new GenericDbParameter("@CalendarView_Id", DbType.Int32, -1, ParameterDirection.InputOutput, CalendarView_Id)
                    };
                }
                
                /// <summary>
                /// The only parameter is an InputOutput indicator that defaults to null, so a
                /// caller can send nothing and still get a value back through it. The nullable
                /// YNIndicator is handed over as is, typed AnsiStringFixedLength with size -1
                /// rather than the length 1 used for the single-character codes.
                /// </summary>
                public static GenericDbParameter[] CheckSqlServerDbo(YNIndicator? IsOwner_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@IsOwner_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, IsOwner_Indicator)
                    };
                }
                
                /// <summary>
                /// Pairs a resource id with a collection of build entries. The entries use the
                /// two-argument constructor, like UnitTestResults_Table, and the collection is
                /// passed to it without being enumerated here.
                /// </summary>
                public static GenericDbParameter[] CIServerBuilds_EnsureBuilds(int? SecureResource_Id, System.Collections.IEnumerable Build_Entries)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                        , new GenericDbParameter("@Build_Entries", Build_Entries)
                    };
                }
                
                /// <summary>
                /// CIBuild_Id is text of up to 255 ANSI characters, the same width as in
                /// Builds_SetCIInfo.
                /// </summary>
                public static GenericDbParameter[] CIServerBuilds_GetBuild(int? SecureResource_Id, string CIBuild_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                        , new GenericDbParameter("@CIBuild_Id", DbType.AnsiString, 255, ParameterDirection.Input, CIBuild_Id)
                    };
                }
                
                /// <summary>
                /// Row_Count defaults to null and is still sent, so the array always holds two
                /// parameters; this method applies no limit of its own.
                /// </summary>
                public static GenericDbParameter[] CIServerBuilds_GetBuilds(int? SecureResource_Id, int? Row_Count = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@SecureResource_Id", DbType.Int32, -1, ParameterDirection.Input, SecureResource_Id)
                        , new GenericDbParameter("@Row_Count", DbType.Int32, -1, ParameterDirection.Input, Row_Count)
                    };
                }
                
                /// <summary>
                /// Node_Name is Unicode up to 100 characters and NodeType_Code is a single ANSI
                /// character. Primary_Indicator comes last as an optional InputOutput YNIndicator,
                /// so the command can send a value back through it.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_CheckPrimary(string Node_Name, string NodeType_Code, int? FailOver_Minutes, YNIndicator? Primary_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Node_Name", DbType.String, 100, ParameterDirection.Input, Node_Name)
                        , new GenericDbParameter("@NodeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code)
                        , new GenericDbParameter("@FailOver_Minutes", DbType.Int32, -1, ParameterDirection.Input, FailOver_Minutes)
                        , new GenericDbParameter("@Primary_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.InputOutput, Primary_Indicator)
                    };
                }
                
                /// <summary>
                /// Unlike ClusterNodes_CheckPrimary, the InputOutput value here is an int id,
                /// ClusterNode_Id, defaulting to null; the node configuration goes as XML text.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_CreateOrUpdate(string Node_Name, string NodeType_Code, string Node_Configuration, int? ClusterNode_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Node_Name", DbType.String, 100, ParameterDirection.Input, Node_Name)
                        , new GenericDbParameter("@NodeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code)
                        , new GenericDbParameter("@Node_Configuration", DbType.Xml, -1, ParameterDirection.Input, Node_Configuration)
                        , new GenericDbParameter("@ClusterNode_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ClusterNode_Id)
                    };
                }
                
                /// <summary>
                /// Name and type code are the two inputs, with the same types and widths as in
                /// ClusterNodes_CreateOrUpdate.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_DeleteNode(string Node_Name, string NodeType_Code)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Node_Name", DbType.String, 100, ParameterDirection.Input, Node_Name)
                        , new GenericDbParameter("@NodeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code)
                    };
                }
                
                /// <summary>
                /// NodeType_Code is optional and defaults to null, but the parameter is always
                /// included, so a null type code still produces a one-element array.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_GetNodes(string NodeType_Code = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@NodeType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, NodeType_Code)
                    };
                }
                
                /// <summary>
                /// No arguments, so an empty array is returned.
                /// </summary>
                public static GenericDbParameter[] ClusterNodes_ReassignStaleJobs()
                {
                    return new GenericDbParameter[]
                    {
                    };
                }
                
                /// <summary>
                /// No arguments; returns an empty array rather than null.
                /// </summary>
                public static GenericDbParameter[] Configuration_GetConfiguration()
                {
                    return new GenericDbParameter[]
                    {
                    };
                }
                
                /// <summary>
                /// Key_Name is declared AnsiString of length 200, the same type and width
                /// Configuration_SetValue uses for the key.
                /// </summary>
                public static GenericDbParameter[] Configuration_GetValue(string Key_Name)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Key_Name", DbType.AnsiString, 200, ParameterDirection.Input, Key_Name)
                    };
                }
                
                /// <summary>
                /// The key is declared as ANSI text of length 200, while Value_Text is a Unicode
                /// String with size -1.
                /// </summary>
                public static GenericDbParameter[] Configuration_SetValue(string Key_Name, string Value_Text)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Key_Name", DbType.AnsiString, 200, ParameterDirection.Input, Key_Name)
                        , new GenericDbParameter("@Value_Text", DbType.String, -1, ParameterDirection.Input, Value_Text)
                    };
                }
                
                /// <summary>
                /// Four required arguments are followed by three optional ones, and
                /// ConfigurationFile_Id is the last of them and the only InputOutput parameter. The
                /// two type codes are single fixed-length ANSI characters that default to null.
                /// FilePath_Text allows 500 ANSI characters, the name 100 Unicode characters, and
                /// Description_Text is Unicode with size -1.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_CreateConfigurationFile(int? Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null, int? ConfigurationFile_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id)
                        , new GenericDbParameter("@FilePath_Text", DbType.AnsiString, 500, ParameterDirection.Input, FilePath_Text)
                        , new GenericDbParameter("@ConfigurationFile_Name", DbType.String, 100, ParameterDirection.Input, ConfigurationFile_Name)
                        , new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text)
                        , new GenericDbParameter("@ConfigType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ConfigType_Code)
                        , new GenericDbParameter("@VariableReplacement_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, VariableReplacement_Code)
                        , new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ConfigurationFile_Id)
                    };
                }
                
                /// <summary>
                /// All seven arguments are required and sent as Input. Template_Indicator is a
                /// nullable YNIndicator typed AnsiStringFixedLength with size -1, while
                /// TransformType_Code and EditorType_Code are single characters; Instance_Name and
                /// Template_Instance_Name share the 100-character ANSI width.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_CreateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id)
                        , new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name)
                        , new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id)
                        , new GenericDbParameter("@Template_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Template_Indicator)
                        , new GenericDbParameter("@Template_Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Template_Instance_Name)
                        , new GenericDbParameter("@TransformType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, TransformType_Code)
                        , new GenericDbParameter("@EditorType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, EditorType_Code)
                    };
                }
                
                /// <summary>
                /// Takes the file versions as one XML string and ReleaseNumbers_Csv as one ANSI
                /// string with size -1; this method does not parse or check either string.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_CreateConfigurationFileVersions(int? ConfigurationFile_Id, string ConfigurationFiles_Xml, string ReleaseNumbers_Csv)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id)
                        , new GenericDbParameter("@ConfigurationFiles_Xml", DbType.Xml, -1, ParameterDirection.Input, ConfigurationFiles_Xml)
                        , new GenericDbParameter("@ReleaseNumbers_Csv", DbType.AnsiString, -1, ParameterDirection.Input, ReleaseNumbers_Csv)
                    };
                }
                
                /// <summary>
                /// Seven required inputs are sent: the ids are ints, Instance_Name is 100 ANSI
                /// characters, DeployedTo_Path 500 and DeployedBy_User_Name 255.
                /// ConfigurationFileDeployment_Id is optional, last and InputOutput, so it can be
                /// left null and still carry a value back from the command.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_DeployConfigurationFile(int? Execution_Id, int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, int? Server_Id, string DeployedTo_Path, string DeployedBy_User_Name, int? ConfigurationFileDeployment_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id)
                        , new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id)
                        , new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name)
                        , new GenericDbParameter("@Version_Number", DbType.Int32, -1, ParameterDirection.Input, Version_Number)
                        , new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, Server_Id)
                        , new GenericDbParameter("@DeployedTo_Path", DbType.AnsiString, 500, ParameterDirection.Input, DeployedTo_Path)
                        , new GenericDbParameter("@DeployedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, DeployedBy_User_Name)
                        , new GenericDbParameter("@ConfigurationFileDeployment_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ConfigurationFileDeployment_Id)
                    };
                }
                
                /// <summary>
                /// Wraps a single configuration file id as one Input parameter, passing null
                /// through unchanged.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_FillVersionGaps(int? ConfigurationFile_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id)
                    };
                }
                
                /// <summary>
                /// IncludeInactiveInstances_Indicator defaults to null and is still sent as the
                /// second Input parameter. Like the other YNIndicator parameters, it is typed
                /// AnsiStringFixedLength with size -1.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_GetConfigurationFile(int? ConfigurationFile_Id, YNIndicator? IncludeInactiveInstances_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id)
                        , new GenericDbParameter("@IncludeInactiveInstances_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactiveInstances_Indicator)
                    };
                }
            }
        }
    }
}
