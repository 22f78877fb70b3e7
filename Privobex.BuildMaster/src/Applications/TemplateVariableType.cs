/*
 * Enumerates the four kinds of template variable: text, list, checkbox and dynamic list.
 */
using System.Collections.Generic;
using Privobex.BuildMaster;
using Privobex.Data;
using Privobex.ComponentModel;
using Privobex.Web;

namespace Privobex.BuildMaster.Applications
{
    public enum TemplateVariableType
    { 
        Text,
        List,
        Checkbox,
        DynamicList
    }
}
