/*
 * Holds error and warning messages as read-only lists; the result is valid only when there are no
 * errors, whatever the warnings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Privobex.BuildMaster
{
    public sealed class PipelineValidationResult
    {
        public PipelineValidationResult(IEnumerable<string> errors, IEnumerable<string> warnings)
        {
            if (errors == null)
                throw new ArgumentNullException(nameof(errors));

            if (warnings == null)
                throw new ArgumentNullException(nameof(warnings));

            // Copying into new lists means later changes to the passed sequences do not show here.
            this.Errors = errors.ToList().AsReadOnly();
            this.Warnings = warnings.ToList().AsReadOnly();
        }

        public bool Valid => this.Errors.Count == 0;
        public IReadOnlyList<string> Errors { get; }
        public IReadOnlyList<string> Warnings { get; }
    }
}
