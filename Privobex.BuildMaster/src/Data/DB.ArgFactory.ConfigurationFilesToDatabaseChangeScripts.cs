/*
 * Builds the ordered, typed parameter lists for database calls about configuration files,
 * containers, credentials, database maintenance and database change scripts. Each static method in
 * the nested ArgFactory class takes nullable arguments and returns a new GenericDbParameter array.
 * Each entry carries an '@'-prefixed name, a DbType, a size, a direction and the raw argument, in
 * the same order as the method's own parameters. ArgFactory is private inside Context, so only
 * Context and its nested types can call these builders. Argument-less methods return the shared
 * empty array, and several create or import builders end with an InputOutput identifier entry.
 */
#pragma warning disable

using System;
using System.Data;
using Privobex.Data;
namespace Privobex.BuildMaster.Data
{
#region Database
    public static partial class DB
    {
        public sealed partial class Context : BuildMasterDatabaseContext
        {
            private static partial class ArgFactory
            {
                /// <summary>
                /// Application_Id has no default, so every caller must pass it, even as null, while
                /// the other four filters default to null. For example, a call with 7 alone yields
                /// five parameters: the first holds 7 and the other four hold null, so each name is
                /// still present in the list.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_GetConfigurationFileDeployments(int? Application_Id, int? ConfigurationFile_Id = null, string Instance_Name = null, int? Server_Id = null, int? File_Count = null)
                {
                    // Size -1 leaves a parameter unsized and is used here for every Int32 entry.
                    // Instance_Name is the one sized entry, a non-Unicode string capped at 100.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                        new GenericDbParameter("@Server_Id", DbType.Int32, -1, ParameterDirection.Input, Server_Id),
                        new GenericDbParameter("@File_Count", DbType.Int32, -1, ParameterDirection.Input, File_Count),
                    };
                }
                /// <summary>
                /// Both arguments are optional, so a call with no arguments still yields two
                /// parameters whose values are null rather than an empty array.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_GetConfigurationFileInstances(int? Application_Id = null, YNIndicator? Active_Indicator = null)
                {
                    // The YNIndicator? value is not converted here; it is stored as-is in a
                    // parameter typed as a fixed-length non-Unicode string with size -1.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                    };
                }
                /// <summary>
                /// Three independent YNIndicator? flags sit beside the application filter. Each
                /// becomes its own entry, so setting one leaves the others untouched in the array.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_GetConfigurationFiles(int? Application_Id = null, YNIndicator? IncludeInactive_Indicator = null, YNIndicator? IncludeInstances_Indicator = null, YNIndicator? IncludeVersions_Indicator = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator),
                        new GenericDbParameter("@IncludeInstances_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInstances_Indicator),
                        new GenericDbParameter("@IncludeVersions_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeVersions_Indicator),
                    };
                }
                /// <summary>
                /// ConfigurationFile_Id is required positionally, while Instance_Name and
                /// Version_Number may be omitted. With (12, "Prod", 3), the array holds 12, "Prod"
                /// and 3 in that order, all as Input.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_GetConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name = null, int? Version_Number = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                        new GenericDbParameter("@Version_Number", DbType.Int32, -1, ParameterDirection.Input, Version_Number),
                    };
                }
                /// <summary>
                /// Takes the same first two arguments as the single-version builder above, without
                /// Version_Number. Both builders type Instance_Name identically, as non-Unicode
                /// capped at 100.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_GetConfigurationFileVersions(int? ConfigurationFile_Id, string Instance_Name = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                    };
                }
                /// <summary>
                /// The widest builder here, with twelve parameters: nine required positionally and
                /// three optional. ConfigurationFile_Id comes last, defaults to null and is the
                /// only InputOutput entry, so a value can be read back from it after the call runs.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_ImportConfigurationFile(int? Application_Id, string FilePath_Text, string ConfigurationFile_Name, string Description_Text, YNIndicator? Active_Indicator, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, string ConfigType_Code = null, string VariableReplacement_Code = null, int? ConfigurationFile_Id = null)
                {
                    // The name and description use DbType.String, which is Unicode, while the
                    // path, user names and codes use AnsiString. The description is unsized, the
                    // path is capped at 500 and the name at 100. ConfigType_Code and
                    // VariableReplacement_Code are fixed-length strings sized to one character.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@FilePath_Text", DbType.AnsiString, 500, ParameterDirection.Input, FilePath_Text),
                        new GenericDbParameter("@ConfigurationFile_Name", DbType.String, 100, ParameterDirection.Input, ConfigurationFile_Name),
                        new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@CreatedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CreatedBy_User_Name),
                        new GenericDbParameter("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CreatedOn_Date),
                        new GenericDbParameter("@ModifiedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, ModifiedBy_User_Name),
                        new GenericDbParameter("@ModifiedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, ModifiedOn_Date),
                        new GenericDbParameter("@ConfigType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ConfigType_Code),
                        new GenericDbParameter("@VariableReplacement_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, VariableReplacement_Code),
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.InputOutput, ConfigurationFile_Id),
                    };
                }
                /// <summary>
                /// All eight arguments are required positionally and none has a default. A caller
                /// without a template must still pass null for Template_Indicator and
                /// Template_Instance_Name.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_ImportConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, YNIndicator? Active_Indicator, int? Environment_Id, YNIndicator? Template_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
                {
                    // Unlike the file import builder, every one of the eight entries is Input.
                    // TransformType_Code and EditorType_Code are one-character fixed-length
                    // strings, and both indicators are unsized.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                        new GenericDbParameter("@Template_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Template_Indicator),
                        new GenericDbParameter("@Template_Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Template_Instance_Name),
                        new GenericDbParameter("@TransformType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, TransformType_Code),
                        new GenericDbParameter("@EditorType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, EditorType_Code),
                    };
                }
                /// <summary>
                /// File_Bytes is the one argument not stored directly: ToSqlValue() is called on it
                /// while the array is built, before any database work. Whatever that call returns
                /// is what the Binary entry carries.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_ImportConfigurationFileVersion(int? ConfigurationFile_Id, string Instance_Name, int? Version_Number, string VersionNotes_Text, DateTime? File_Date, VarBinaryInput File_Bytes, string CreatedBy_User_Name, DateTime? CreatedOn_Date)
                {
                    // DbType.Binary with size -1 leaves the byte payload unsized.
                    // VersionNotes_Text is capped at 500 non-Unicode characters and
                    // CreatedBy_User_Name at 255.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                        new GenericDbParameter("@Version_Number", DbType.Int32, -1, ParameterDirection.Input, Version_Number),
                        new GenericDbParameter("@VersionNotes_Text", DbType.AnsiString, 500, ParameterDirection.Input, VersionNotes_Text),
                        new GenericDbParameter("@File_Date", DbType.DateTime, -1, ParameterDirection.Input, File_Date),
                        new GenericDbParameter("@File_Bytes", DbType.Binary, -1, ParameterDirection.Input, File_Bytes.ToSqlValue()),
                        new GenericDbParameter("@CreatedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CreatedBy_User_Name),
                        new GenericDbParameter("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CreatedOn_Date),
                    };
                }
                /// <summary>
                /// Produces a one-entry array holding only the configuration file identifier as
                /// Input.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_PurgeConfigurationFile(int? ConfigurationFile_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                    };
                }
                /// <summary>
                /// UnlinkTemplate_Indicator has no default, so callers must pass it explicitly,
                /// null included. It travels as a fixed-length indicator after the file id and the
                /// 100-character instance name.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_PurgeConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, YNIndicator? UnlinkTemplate_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                        new GenericDbParameter("@UnlinkTemplate_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, UnlinkTemplate_Indicator),
                    };
                }
                /// <summary>
                /// Five required arguments come in a different order from the import builder:
                /// Active_Indicator is second and the name comes before the path. Callers must
                /// follow this signature, and the array keeps this method's order.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_UpdateConfigurationFile(int? ConfigurationFile_Id, YNIndicator? Active_Indicator, string ConfigurationFile_Name, string FilePath_Text, string Description_Text, string ConfigType_Code = null, string VariableReplacement_Code = null)
                {
                    // Shared columns are typed as in the import builder: a Unicode name of 100, a
                    // non-Unicode path of 500, an unsized Unicode description and one-character
                    // codes. No InputOutput entry is produced here.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@ConfigurationFile_Name", DbType.String, 100, ParameterDirection.Input, ConfigurationFile_Name),
                        new GenericDbParameter("@FilePath_Text", DbType.AnsiString, 500, ParameterDirection.Input, FilePath_Text),
                        new GenericDbParameter("@Description_Text", DbType.String, -1, ParameterDirection.Input, Description_Text),
                        new GenericDbParameter("@ConfigType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, ConfigType_Code),
                        new GenericDbParameter("@VariableReplacement_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, VariableReplacement_Code),
                    };
                }
                /// <summary>
                /// Environment_Id comes before Active_Indicator here, the reverse of the instance
                /// import builder, and there is no Template_Indicator argument. The seven entries
                /// keep this method's order.
                /// </summary>
                public static GenericDbParameter[] ConfigurationFiles_UpdateConfigurationFileInstance(int? ConfigurationFile_Id, string Instance_Name, int? Environment_Id, YNIndicator? Active_Indicator, string Template_Instance_Name, string TransformType_Code, string EditorType_Code)
                {
                    // Template_Instance_Name shares the 100-character non-Unicode typing of
                    // Instance_Name, and both codes are single-character fixed-length strings.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@ConfigurationFile_Id", DbType.Int32, -1, ParameterDirection.Input, ConfigurationFile_Id),
                        new GenericDbParameter("@Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Instance_Name),
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@Template_Instance_Name", DbType.AnsiString, 100, ParameterDirection.Input, Template_Instance_Name),
                        new GenericDbParameter("@TransformType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, TransformType_Code),
                        new GenericDbParameter("@EditorType_Code", DbType.AnsiStringFixedLength, 1, ParameterDirection.Input, EditorType_Code),
                    };
                }
                /// <summary>
                /// Three required names come first and the remaining five default to null.
                /// Container_Id is last and InputOutput, so a caller may leave it null and read it
                /// after execution. For example, ("app", "reg", "v1") yields eight entries, the
                /// last five holding null.
                /// </summary>
                public static GenericDbParameter[] Containers_CreateContainer(string Repository_Name, string SecureResource_Name, string Tag_Name, int? Build_Id = null, int? AddedToBuildIn_Execution_Id = null, string Image_Digest = null, YNIndicator? Active_Indicator = null, int? Container_Id = null)
                {
                    // Repository_Name (255) and Tag_Name (100) are Unicode, while
                    // SecureResource_Name (50) and Image_Digest (200) are non-Unicode.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Repository_Name", DbType.String, 255, ParameterDirection.Input, Repository_Name),
                        new GenericDbParameter("@SecureResource_Name", DbType.AnsiString, 50, ParameterDirection.Input, SecureResource_Name),
                        new GenericDbParameter("@Tag_Name", DbType.String, 100, ParameterDirection.Input, Tag_Name),
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                        new GenericDbParameter("@AddedToBuildIn_Execution_Id", DbType.Int32, -1, ParameterDirection.Input, AddedToBuildIn_Execution_Id),
                        new GenericDbParameter("@Image_Digest", DbType.AnsiString, 200, ParameterDirection.Input, Image_Digest),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@Container_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Container_Id),
                    };
                }
                /// <summary>
                /// Container_Id is sent here as plain Input, unlike in the create builder where the
                /// same name is InputOutput.
                /// </summary>
                public static GenericDbParameter[] Containers_DeleteContainer(int? Container_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Container_Id", DbType.Int32, -1, ParameterDirection.Input, Container_Id),
                    };
                }
                /// <summary>
                /// Every filter is optional. A call with no arguments yields five null-valued
                /// parameters rather than an empty array, so every name is present.
                /// </summary>
                public static GenericDbParameter[] Containers_GetContainers(string Repository_Name = null, string SecureResource_Name = null, string Tag_Name = null, int? Application_Id = null, int? Build_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Repository_Name", DbType.String, 255, ParameterDirection.Input, Repository_Name),
                        new GenericDbParameter("@SecureResource_Name", DbType.AnsiString, 50, ParameterDirection.Input, SecureResource_Name),
                        new GenericDbParameter("@Tag_Name", DbType.String, 100, ParameterDirection.Input, Tag_Name),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Build_Id", DbType.Int32, -1, ParameterDirection.Input, Build_Id),
                    };
                }
                /// <summary>
                /// Both arguments are required positionally. Passing null for Active_Indicator
                /// still produces that entry, with a null value.
                /// </summary>
                public static GenericDbParameter[] Containers_SetActive(int? Container_Id, YNIndicator? Active_Indicator)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Container_Id", DbType.Int32, -1, ParameterDirection.Input, Container_Id),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                    };
                }
                /// <summary>
                /// Six arguments are required, and the optional Credential_Id is placed last as
                /// InputOutput. A caller may pass null or an existing id and read the entry back
                /// after the call.
                /// </summary>
                public static GenericDbParameter[] Credentials_CreateOrUpdateCredential(string Credential_Name, int? Environment_Id, int? Application_Id, string LegacyResourceCredentialType_Name, string Configuration_Xml, YNIndicator? AllowFunctionAccess_Indicator, int? Credential_Id = null)
                {
                    // Configuration_Xml is typed DbType.Xml and left unsized. Credential_Name is
                    // Unicode up to 50, while LegacyResourceCredentialType_Name is non-Unicode up
                    // to 50.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Credential_Name", DbType.String, 50, ParameterDirection.Input, Credential_Name),
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@LegacyResourceCredentialType_Name", DbType.AnsiString, 50, ParameterDirection.Input, LegacyResourceCredentialType_Name),
                        new GenericDbParameter("@Configuration_Xml", DbType.Xml, -1, ParameterDirection.Input, Configuration_Xml),
                        new GenericDbParameter("@AllowFunctionAccess_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, AllowFunctionAccess_Indicator),
                        new GenericDbParameter("@Credential_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Credential_Id),
                    };
                }
                /// <summary>
                /// Produces a single Input entry with the credential identifier.
                /// </summary>
                public static GenericDbParameter[] Credentials_DeleteCredential(int? Credential_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Credential_Id", DbType.Int32, -1, ParameterDirection.Input, Credential_Id),
                    };
                }
                /// <summary>
                /// Same one-entry shape as the delete builder, so the two arrays differ only in
                /// which method produced them.
                /// </summary>
                public static GenericDbParameter[] Credentials_GetCredential(int? Credential_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Credential_Id", DbType.Int32, -1, ParameterDirection.Input, Credential_Id),
                    };
                }
                /// <summary>
                /// Only the name is required; application and environment default to null. The name
                /// keeps the same Unicode, 50-character typing as in the create builder, so lookups
                /// match how names are sent on create.
                /// </summary>
                public static GenericDbParameter[] Credentials_GetCredentialByName(string Credential_Name, int? Application_Id = null, int? Environment_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Credential_Name", DbType.String, 50, ParameterDirection.Input, Credential_Name),
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Environment_Id", DbType.Int32, -1, ParameterDirection.Input, Environment_Id),
                    };
                }
                /// <summary>
                /// Takes no arguments and returns Array.Empty, a shared zero-length array, so
                /// nothing is allocated per call. Callers must not add to it or rely on getting a
                /// distinct instance.
                /// </summary>
                public static GenericDbParameter[] Credentials_GetCredentials()
                {
                    return Array.Empty<GenericDbParameter>();
                }
                /// <summary>
                /// Uses the same shared empty array as the other argument-less builders.
                /// </summary>
                public static GenericDbParameter[] Database_GetInfo()
                {
                    return Array.Empty<GenericDbParameter>();
                }
                /// <summary>
                /// Also returns the shared empty array, so every argument-less builder hands back
                /// the same instance.
                /// </summary>
                public static GenericDbParameter[] Database_UpdateStats()
                {
                    return Array.Empty<GenericDbParameter>();
                }
                /// <summary>
                /// ScriptIds_Csv packs several identifiers into one unsized non-Unicode string, for
                /// example "4,9,15". This builder does not split, check or format it, so the caller
                /// supplies the finished text. Execution_Id is last, InputOutput and defaults to
                /// null.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_CreateExecution(int? DatabaseConnection_Id, string ScriptIds_Csv, int? Execution_Id = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@DatabaseConnection_Id", DbType.Int32, -1, ParameterDirection.Input, DatabaseConnection_Id),
                        new GenericDbParameter("@ScriptIds_Csv", DbType.AnsiString, -1, ParameterDirection.Input, ScriptIds_Csv),
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Execution_Id),
                    };
                }
                /// <summary>
                /// Application_Id, Release_Number, Script_Name, Script_Text and Active_Indicator
                /// are required. Group_Name and Script_Id are optional, with Script_Id last as
                /// InputOutput.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_CreateOrUpdateChangeScript(int? Application_Id, string Release_Number, string Script_Name, string Script_Text, YNIndicator? Active_Indicator, string Group_Name = null, int? Script_Id = null)
                {
                    // Script_Name is non-Unicode up to 250 here, while Script_Text is Unicode and
                    // unsized. Release_Number and Group_Name are non-Unicode up to 50.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                        new GenericDbParameter("@Script_Name", DbType.AnsiString, 250, ParameterDirection.Input, Script_Name),
                        new GenericDbParameter("@Script_Text", DbType.String, -1, ParameterDirection.Input, Script_Text),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@Group_Name", DbType.AnsiString, 50, ParameterDirection.Input, Group_Name),
                        new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Script_Id),
                    };
                }
                /// <summary>
                /// Produces a single Input entry; Script_Id is not InputOutput here as it is in the
                /// create builder.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_DeleteChangeScript(int? Script_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    };
                }
                /// <summary>
                /// Same one-entry shape as the delete builder above.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_GetChangeScript(int? Script_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.Input, Script_Id),
                    };
                }
                /// <summary>
                /// Application_Id is required, while the release, the inactive flag and
                /// DatabaseChangeScript_Count default to null. All four entries are emitted either
                /// way, so a null count still appears by name.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_GetChangeScripts(int? Application_Id, string Release_Number = null, YNIndicator? IncludeInactive_Indicator = null, int? DatabaseChangeScript_Count = null)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Application_Id", DbType.Int32, -1, ParameterDirection.Input, Application_Id),
                        new GenericDbParameter("@Release_Number", DbType.AnsiString, 50, ParameterDirection.Input, Release_Number),
                        new GenericDbParameter("@IncludeInactive_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, IncludeInactive_Indicator),
                        new GenericDbParameter("@DatabaseChangeScript_Count", DbType.Int32, -1, ParameterDirection.Input, DatabaseChangeScript_Count),
                    };
                }
                /// <summary>
                /// Execution_Id is plain Input here, whereas the create-execution builder marks the
                /// same name InputOutput.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_GetExecution(int? Execution_Id)
                {
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Execution_Id", DbType.Int32, -1, ParameterDirection.Input, Execution_Id),
                    };
                }
                /// <summary>
                /// Takes ten parameters, nine of them required. Script_Guid (DbType.Guid) and
                /// Release_Id stand where the create-or-update builder takes an application and a
                /// release number. Script_Id again ends the list as an optional InputOutput entry.
                /// </summary>
                public static GenericDbParameter[] DatabaseChangeScripts_ImportChangeScript(string Script_Name, string Script_Text, YNIndicator? Active_Indicator, string CreatedBy_User_Name, DateTime? CreatedOn_Date, string ModifiedBy_User_Name, DateTime? ModifiedOn_Date, Guid? Script_Guid, int? Release_Id, int? Script_Id = null)
                {
                    // Script_Name is Unicode here (DbType.String, 250), unlike its non-Unicode
                    // typing in the create-or-update builder, so the two builders send the same
                    // name with different types.
                    return new GenericDbParameter[]
                    {
                        new GenericDbParameter("@Script_Name", DbType.String, 250, ParameterDirection.Input, Script_Name),
                        new GenericDbParameter("@Script_Text", DbType.String, -1, ParameterDirection.Input, Script_Text),
                        new GenericDbParameter("@Active_Indicator", DbType.AnsiStringFixedLength, -1, ParameterDirection.Input, Active_Indicator),
                        new GenericDbParameter("@CreatedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, CreatedBy_User_Name),
                        new GenericDbParameter("@CreatedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, CreatedOn_Date),
                        new GenericDbParameter("@ModifiedBy_User_Name", DbType.AnsiString, 255, ParameterDirection.Input, ModifiedBy_User_Name),
                        new GenericDbParameter("@ModifiedOn_Date", DbType.DateTime, -1, ParameterDirection.Input, ModifiedOn_Date),
                        new GenericDbParameter("@Script_Guid", DbType.Guid, -1, ParameterDirection.Input, Script_Guid),
                        new GenericDbParameter("@Release_Id", DbType.Int32, -1, ParameterDirection.Input, Release_Id),
                        new GenericDbParameter("@Script_Id", DbType.Int32, -1, ParameterDirection.InputOutput, Script_Id),
                    };
                }
            }
        }
    }
#endregion
}
