/*
 * A template's contract: a settable name plus its input and output arguments, each held as a
 * settable sequence of TsArgument values.
 */
using System.Collections.Generic;
using Privobex.Diagnostics;
using System.Xml.Serialization;
using Privobex.ComponentModel;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.BuildMaster.Extensibility.Variables;

namespace Privobex.BuildMaster.PlanEditor
{
    public interface ITsTemplate
    {
        string TemplateName { get; set; }
        IEnumerable<TsArgument> TemplateArguments { get; set; }
        IEnumerable<TsArgument> TemplateOutputArguments { get; set; }
    }
}
