/*
 * Serves a JSON editor for a single action statement. Without a "save" query value, it reads a
 * statement from the request body and returns the operation's editor view as an HTML string, plus
 * a context invocation. With that value, it parses it as a qualified operation name and reads the
 * body as that operation editor's model. It then builds an action statement from the model and
 * returns it in the same statement form. Both paths find the operation through ExtensionsManager
 * and OperationEditor.
 */
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.BuildMaster.PlanEditor;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.ExecutionEngine;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.DP;
using Privobex.Web.Handlers;
using Privobex.Web.PageFree;
using Newtonsoft.Json;

namespace Privobex.Otter.WebApplication.Pages.Plans.Editor
{
    [CanonicalUrl("/plans/editor/action-statement-editor")]
    internal sealed class ActionStatementEditorHandler : SimpleHandler
    {
        protected override void ProcessRequest(HttpContext context)
        {
            var serializer = JsonSerializer.CreateDefault();

            // Any non-empty "save" value selects the save path, and that value is the operation
            // name.
            var saveMode = context.Request.QueryString["save"];

            context.Response.ContentType = "application/json";
            if (string.IsNullOrEmpty(saveMode))
            {
                var model = (TsStatement)serializer.Deserialize(new System.IO.StreamReader(context.Request.InputStream), typeof(TsStatement));
                serializer.Serialize(context.Response.Output, GetActionStatementEditor(model));
            }
            else
            {
                var operationName = QualifiedName.Parse(saveMode);
                var operation = ExtensionsManager.TryGetOperation(operationName.Namespace, operationName.Name);
                var editor = OperationEditor.FromOperationType(operation);

                // The body's type depends on the operation, so the editor must be resolved before
                // the body can be read.
                var model = serializer.Deserialize(new System.IO.StreamReader(context.Request.InputStream), editor.ModelType);

                var updatedStatement = editor.CreateActionStatement(operationName, model);

                serializer.Serialize(context.Response.Output, TsStatement.FromStatement(updatedStatement));
            }
        }

        private static ActionStatementEditor GetActionStatementEditor(TsStatement tsstatement)
        {
            var operationName = QualifiedName.Parse(tsstatement.ActionName);

            // This exact-name check runs before the lookup and returns only an error view, leaving
            // Context null.
            if (tsstatement.ActionName == "Execute-LegacyAction")
            {
                return new ActionStatementEditor
                {
                    View = InfoBox.Error("Legacy Actions cannot be edited in Visual Mode.").ToString()
                };
            }

            var operation = ExtensionsManager.TryGetOperation(operationName.Namespace, operationName.Name);
            // An unknown operation produces an error view instead of an exception.
            if (operation == null)
            {
                return new ActionStatementEditor()
                {
                    View = InfoBox.Error("An operation named ", new B(tsstatement.ActionName), " could not be loaded.").ToString()
                };
            }

            var editor = OperationEditor.FromOperationType(operation);

            var statement = (ActionStatement)tsstatement.ToStatement();

            return new ActionStatementEditor()
            {
                View = editor.CreateView(statement).ToString(),
                Context = editor.CreateDpContextInvocation(statement)
            };
        }

        /// <summary>
        /// Response shape for the view path, where View holds rendered HTML markup.
        /// </summary>
        public class ActionStatementEditor
        {
            public string View { get; set; }
            public DpContextInvocation Context { get; set; }
        }
    }
}
