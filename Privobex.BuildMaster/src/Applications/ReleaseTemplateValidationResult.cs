using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.BuildMaster.Applications
{
    /// <summary>
    /// Holds the results of validating the syntax of <see cref="ReleaseTemplate"/> script.
    /// </summary>
    public sealed class ReleaseTemplateValidationResult
    {
        /// <summary>
        /// Initializes a new instance of the ReleaseTemplateValidationResult class.
        /// </summary>
        /// <param name="errors">Validation errors.</param>
        /// <param name="warnings">Validation warnings.</param>
        public ReleaseTemplateValidationResult(IEnumerable<string> errors, IEnumerable<string> warnings)
        {
            // Copying into a new list means later changes to the caller's sequence never show up
            // here; a null sequence is rejected rather than treated as empty, so Valid is only
            // true when an empty error list was passed in.
            this.Errors = (errors ?? throw new ArgumentNullException(nameof(errors))).ToList().AsReadOnly();
            // Warnings are snapshotted the same way, and ValidNoWarnings depends on both lists
            // being fixed at construction.
            this.Warnings = (warnings ?? throw new ArgumentNullException(nameof(warnings))).ToList().AsReadOnly();
        }
        /// <summary>
        /// Gets whether validation was successful with no errors.
        /// </summary>
        public bool Valid => this.Errors.Count == 0;
        /// <summary>
        /// Gets whether validation was successful with no warnings.
        /// </summary>
        public bool ValidNoWarnings => this.Valid && this.Warnings.Count == 0;
        /// <summary>
        /// Gets a list of error messages.
        /// </summary>
        public IReadOnlyList<string> Errors { get; }
        /// <summary>
        /// Gets a list of warning messages.
        /// </summary>
        public IReadOnlyList<string> Warnings { get; }
    }
}
