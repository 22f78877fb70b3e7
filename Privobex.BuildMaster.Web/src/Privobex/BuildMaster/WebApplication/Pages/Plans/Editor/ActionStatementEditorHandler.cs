/*
 * JSON endpoint that the plan editor calls to edit action statements visually. When there is no
 * "save" query parameter, it reads a TsStatement from the request body and returns the operation
 * editor's rendered view and its DP context. When "save" names an operation, it reads the body as
 * that operation editor's model and returns the resulting action statement converted back to
 * TsStatement form. The handler itself is passed to the operation editors as their
 * IOperationEditorContext, and its query arguments supply that context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Privobex.BuildMaster.Extensibility;
using Privobex.Extensibility.RaftRepositories;
using Privobex.ExecutionEngine;
using Privobex.Web;
using Privobex.Web.Controls;
using Privobex.Web.Controls.SimpleHtml;
using Privobex.Web.DP;
using Privobex.Web.Handlers;
using Privobex.Web.HttpArgs;
using Privobex.Web.PageFree;
using Privobex.BuildMaster.Web.Controls.Plans;
using Newtonsoft.Json;

namespace Privobex.BuildMaster.WebApplication.Pages.Plans.Editor
{
    [CanonicalUrl("/plans/editor/action-statement-editor")]
    internal sealed class ActionStatementEditorHandler : SimpleHandler, IOperationEditorContext
    {
        [QueryStringArgument(IsOptional = true)]
        public int? ApplicationId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? PlanId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public RaftItemType? PlanType { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public int? RaftId { get; set; }

        [QueryStringArgument(IsOptional = true)]
        public string PlanName { get; set; }

        /// <summary>
        /// The project id is the same value as the application id.
        /// </summary>
        public int? ProjectId => this.ApplicationId;

        public static string BuildUrl(int? applicationId, int? planId, RaftItemType? planType, int? raftId, string planName)
        {
            return HttpArgumentProvider.BuildUrl<ActionStatementEditorHandler>(
                new KeyValuePair<string, object>(nameof(ApplicationId), applicationId),
                new KeyValuePair<string, object>(nameof(PlanId), planId),
                new KeyValuePair<string, object>(nameof(PlanType), planType),
                new KeyValuePair<string, object>(nameof(RaftId), raftId),
                new KeyValuePair<string, object>(nameof(PlanName), planName)
            );
        }

        /// <summary>
        /// The name is parsed before the legacy check. A legacy action, or an operation that cannot
        /// be loaded, returns only an error view with no Context. Otherwise the view and the
        /// context both come from the same editor and statement.
        /// </summary>
        private static ActionStatementEditor GetActionStatementEditor(PlanEditor.TsStatement tsstatement, IOperationEditorContext editorContext)
        {
            var actionName = QualifiedName.Parse(tsstatement.ActionName);
            if (tsstatement.ActionName == "Execute-LegacyAction")
                return new ActionStatementEditor { View = InfoBox.Error("Legacy Actions cannot be edited in Visual Mode.").ToString() };
            else
            {
                var type = ExtensionsManager.TryGetOperation(actionName.Namespace, actionName.Name);
                if (type == null)
                    return new ActionStatementEditor { View = InfoBox.Error("An operation named ", new B(tsstatement.ActionName), " could not be loaded.").ToString() };

                var editor = OperationEditor.FromOperationType(type, editorContext);
                // ToStatement must produce an ActionStatement here, or the cast throws
                // InvalidCastException.
                var statement = (ActionStatement)tsstatement.ToStatement();
                return new ActionStatementEditor
                {
                    View = editor.CreateView(statement).ToString(),
                    Context = editor.CreateDpContextInvocation(statement)
                };
            }
        }

        protected override void ProcessRequest(HttpContext context)
        {
            // This must run first, because the context properties that the operation editors read
            // come from these arguments.
            HttpArgumentProvider.InitializeArguments(this, context);

            var serializer = JsonSerializer.CreateDefault();

            // The presence of the "save" parameter picks which of the two modes runs.
            string saveName = context.Request.QueryString["save"];
            context.Response.ContentType = "application/json";

            if (string.IsNullOrEmpty(saveName))
            {
                using (var stream = new StreamReader(context.Request.InputStream))
                {
                    var tsstatement = (PlanEditor.TsStatement)serializer.Deserialize(stream, typeof(PlanEditor.TsStatement));
                    serializer.Serialize(context.Response.Output, GetActionStatementEditor(tsstatement, this));
                }
            }
            else
            {
                using (var stream = new StreamReader(context.Request.InputStream))
                {
                    var operationName = QualifiedName.Parse(saveName);
                    // The operation editor's ModelType decides which type the request body is
                    // deserialized into.
                    var opEditor = OperationEditor.FromOperationType(ExtensionsManager.TryGetOperation(operationName.Namespace, operationName.Name), this);

                    var config = serializer.Deserialize(stream, opEditor.ModelType);
                    // The configuration becomes an engine action statement, which is then sent
                    // back in the editor's TsStatement form.
                    var action = opEditor.CreateActionStatement(operationName, config);

                    serializer.Serialize(context.Response.Output, PlanEditor.TsStatement.FromStatement(action));
                }
            }
        }

        /// <summary>
        /// This is the response body for the view mode. View holds HTML, and Context is left null
        /// when an error view is returned.
        /// </summary>
        public class ActionStatementEditor
        {
            public string View { get; set; }
            public DpContextInvocation Context { get; set; }
        }
    }
}
