namespace Privobex.Documentation
{
    /// <summary>
    /// Contains common descriptions for operations.
    /// </summary>
    public static class CommonDescriptions
    {
        /// <summary>
        /// Gets the common masking support help text.
        /// </summary>
        public const string MaskingHelp = @"See <a href=""http://support.example/kb/1119"" target=""_blank"">KB#1119</a> to learn more about masking syntax.";
        /// <summary>
        /// Gets the description for a source directory.
        /// </summary>
        public const string SourceDirectory = "The source directory used for the operation. The default is the working directory of the agent.";
        /// <summary>
        /// Gets the description for a target directory.
        /// </summary>
        public const string TargetDirectory = "The directory of the operation's output.";
        /// <summary>
        /// Gets the description of the common \"IncludeMask\" parameter.
        /// </summary>
        public const string IncludeMask = @"Specifies the files to include for the operation. The default is *. To learn more about masking, visit the <a href=""#"">Masking documentation</a>.";
        /// <summary>
        /// Gets the description of the common \"ExcludeMask\" parameter.
        /// </summary>
        public const string ExcludeMask = @"Specifies the files to exclude for the operation. To learn more about masking, visit the <a href=""#"">Masking documentation</a>.";
        /// <summary>
        /// Gets the description of the common \"VerboseLogging\" parameter.
        /// </summary>
        public const string VerboseLogging = "When set to true, the operation will write to the logs more aggressively than normal. The default is false.";
        /// <summary>
        /// Gets the description of the common \"Overwrite\" parameter.
        /// </summary>
        public const string Overwrite = "When set to true, instructs the operation to overwrite target files. The default is false.";
        /// <summary>
        /// Gets the description of the common \"Key\" parameter.
        /// </summary>
        public const string Key = "The configuration key name represented by the ensuring operation.";
        /// <summary>
        /// Gets the description of the common \"ExpectedValue\" parameter.
        /// </summary>
        public const string ExpectedValue = "The expected value used by the ensuring operation that causes the Configure operation to run if it does not match the value returned from the Collect phase.";
        /// <summary>
        /// Gets the description of the common "Exists" parameter.
        /// </summary>
        public const string Exists = "Determines whether the configuration described by the ensuring operation should exist on the server. The default value is true. Ensuring operations with this value set to false will cause the object to be removed from the server.";
        /// <summary>
        /// Gets the common documentation for the Credentials argument.
        /// </summary>
        public const string Credentials = "The name of the credentials to use for this operation. If credentials are not unique solely by name in the system, they must be fully qualified with the scope resolution operator (i.e. ::).";
    }
}
