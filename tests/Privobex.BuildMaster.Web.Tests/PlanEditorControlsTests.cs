using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Privobex.BuildMaster.Data;
using Privobex.BuildMaster.Extensibility.Operations.Artifacts;
using Privobex.BuildMaster.Web.Controls.Plans;
using Privobex.ExecutionEngine;
using Privobex.Extensibility;
using Privobex.Extensibility.Credentials;
using Privobex.Extensibility.Operations;
using Privobex.Extensions.Credentials;
using Privobex.Web.Controls;
using Privobex.Web.DP;
using Privobex.Web.Handlers;
using Xunit;

[assembly: Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurer(typeof(Privobex.BuildMaster.Web.Tests.PlanEditorControlsTests.MailConfigurer))]

namespace Privobex.BuildMaster.Web.Tests
{
    /// <summary>The plan editor's operation editor (001) as its handler opens and saves a statement, and action links.</summary>
    public class PlanEditorControlsTests
    {
        /// <summary>Where the editor was opened: a plan of an application, as the plan editor's handler says.</summary>
        private sealed class PlanContext : IOperationEditorContext
        {
            public int? ApplicationId => 1;
            public int? PlanId => null;
            public int? RaftId => 1;
            public string PlanName => "Deploy";
            public Privobex.Extensibility.RaftRepositories.RaftItemType? PlanType => null;
        }

        private static Dictionary<string, object> Rules(DpContextInvocation context, string name) => context.Validators.Single(v => v.Name == name).Validator;

        [Fact]
        public void OperationEditor_OpensAStatementOfAProductOperation()
        {
            var statement = new ActionStatement("Deploy-Artifact", new Dictionary<string, string> { ["To"] = "out", ["Verbose"] = "true" }, new[] { "web" });
            var editor = OperationEditor.FromOperationType(typeof(DeployArtifactOperation), new PlanContext());

            var view = editor.CreateView(statement).ToString();
            var context = editor.CreateDpContextInvocation(statement);
            var model = (IDictionary<string, string>)context.Data;

            // One tab per category, the uncategorized arguments under "General" first.
            Assert.Contains("<ul class=\"tabs underlined\"><li><a>General</a></li><li><a>Source</a></li><li><a>Advanced</a></li></ul>", view);
            Assert.Contains("data-bind=\"planargvalue: TargetDirectory", view);
            Assert.Equal("web", model["ArtifactName"]);
            Assert.Equal("out", model["TargetDirectory"]);
            Assert.Equal("true", model["VerboseLogging"]);
            Assert.Null(model["BuildNumber"]);
            Assert.Equal(new[] { "true", "false" }, (IEnumerable<string>)Rules(context, "VerboseLogging")["LiteralValues"]);
        }

        [Fact]
        public void OperationEditor_SavesOnlyValuesThatDifferFromTheDefaults()
        {
            var editor = OperationEditor.FromOperationType(typeof(DeployArtifactOperation), new PlanContext());
            var model = new Dictionary<string, string> { ["ArtifactName"] = "web", ["TargetDirectory"] = "out", ["VerboseLogging"] = "False", ["TransferAllFiles"] = "true" };

            var statement = editor.CreateActionStatement("Deploy-Artifact", model);

            Assert.Equal(new[] { "web" }, statement.PositionalArguments.ToArray());
            Assert.Equal(new Dictionary<string, string> { ["To"] = "out", ["TransferAll"] = "true" }, statement.Arguments.ToDictionary(a => a.Key, a => a.Value));
            Assert.Throws<System.ArgumentException>(() => OperationEditor.FromOperationType(typeof(string), new PlanContext()));
        }

        [ScriptAlias("Connect")]
        public sealed class ConnectOperation : ExecuteOperation, IHasCredentials<UsernamePasswordCredentials>
        {
            [ScriptAlias("Host")]
            [DpValidate(Required = true, MaximumLength = 20)]
            public string Host { get; set; }
            [ScriptAlias("Credentials")]
            public string CredentialName { get; set; }
            [ScriptAlias("Status")]
            [Output]
            public string Status { get; set; }

            public override Task ExecuteAsync(IOperationExecutionContext context) => Task.CompletedTask;
        }

        [Fact]
        public void OperationEditor_OffersStoredCredentialsOfTheOperationsType()
        {
            var suffix = System.Guid.NewGuid().ToString("N").Substring(0, 8);
            DB.Credentials_CreateOrUpdateCredential("up-" + suffix, null, null, "UsernamePassword", Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new UsernamePasswordCredentials()), null);
            DB.Credentials_CreateOrUpdateCredential("key-" + suffix, null, null, "PrivateKey", Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new PrivateKeyCredentials()), null);
            var statement = new ActionStatement("Connect", new Dictionary<string, string> { ["Host"] = "h" }, null, new Dictionary<string, RuntimeVariableName> { ["Status"] = RuntimeVariableName.Parse("$s") });

            var context = OperationEditor.FromOperationType(typeof(ConnectOperation), new PlanContext()).CreateDpContextInvocation(statement);

            var credentials = (IEnumerable<string>)Rules(context, "CredentialName")["LiteralValues"];
            Assert.Contains("up-" + suffix, credentials);
            Assert.DoesNotContain("key-" + suffix, credentials);
            Assert.Equal(true, Rules(context, "Host")["Required"]);
            Assert.Equal(20, Rules(context, "Host")["MaximumLength"]);
            Assert.NotNull(Rules(context, "Status")["Pattern"]);
            Assert.Equal("$s", ((IDictionary<string, string>)context.Data)["Status"]);
        }

        /// <summary>The configurer of this assembly's extensions: what their editors read from its stored profile.</summary>
        public sealed class MailConfigurer : Privobex.BuildMaster.Extensibility.Configurers.Extension.ExtensionConfigurerBase
        {
            [Privobex.Serialization.Persistent]
            public string Server { get; set; }
        }

        /// <summary>A variable editor of this assembly, as an extension ships one.</summary>
        private sealed class MailVariableEditor : Privobex.BuildMaster.Web.Controls.Extensions.VariableEditorBase
        {
            public MailConfigurer Configurer => (MailConfigurer)this.GetExtensionConfigurer();
            public override void BindToForm(Privobex.BuildMaster.Extensibility.Variables.VariableBase extension) { }
            public override Privobex.BuildMaster.Extensibility.Variables.VariableBase CreateFromForm() => null;
        }

        private static void StoreProfile(string name, string server, bool isDefault)
        {
            var xml = Privobex.Serialization.Persistence.SerializeToPersistedObjectXml(new MailConfigurer { Server = server });
            using (var conn = new Npgsql.NpgsqlConnection(System.Environment.GetEnvironmentVariable("BUILDMASTER_POSTGRES_CONNECTION_STRING")))
            {
                conn.Open();
                using (var cmd = new Npgsql.NpgsqlCommand("INSERT INTO \"ExtensionConfigurations\" (\"ExtensionConfigurer_Name\", \"Profile_Name\", \"Extension_Configuration\", \"Default_Indicator\") VALUES ($1, $2, $3, $4)", conn))
                {
                    cmd.Parameters.Add(new Npgsql.NpgsqlParameter { Value = typeof(MailConfigurer).FullName + "," + typeof(MailConfigurer).Assembly.GetName().Name });
                    cmd.Parameters.Add(new Npgsql.NpgsqlParameter { Value = name });
                    cmd.Parameters.Add(new Npgsql.NpgsqlParameter { Value = xml });
                    cmd.Parameters.Add(new Npgsql.NpgsqlParameter { Value = isDefault });
                    cmd.ExecuteNonQuery();
                }
            }
        }

        [Fact]
        public void VariableEditor_ReadsItsExtensionsDefaultConfigurationProfile()
        {
            Assert.Null(new MailVariableEditor().Configurer.Server);

            StoreProfile("test", "test.example", false);
            StoreProfile("production", "mail.example", true);

            Assert.Equal("mail.example", new MailVariableEditor().Configurer.Server);
        }

        private static readonly List<string> calls = new List<string>();

        private static void Toggle(int id, string name) { lock (calls) calls.Add(id + ":" + name); }

        private static async Task RefreshAsync(int id) { await Task.Yield(); lock (calls) calls.Add("refresh " + id); }

        private static string Request(string url) => PageHost.Run(null, "GET", url, null, ctx => DynamicHttpHandling.GetHttpHandler(new GetHandlerParams(ctx, null, null, null)));

        [Fact]
        public void ActionHyperLink_CallsItsMethodWithTheArgumentsItWasMadeWith()
        {
            var link = new ActionHyperLink(ActionHandlerDirective.Create<int, string>(Toggle, 7, "a&b"), "close") { ID = "close", ConfirmationMessage = "Sure?", RefreshOnClose = true };
            var refresh = new ActionHyperLink(ActionHandlerDirective.CreateAsync<int>(RefreshAsync, 3), "refresh") { ID = "refresh" };

            var html = link.ToString();
            var href = HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(html, "href=\"([^\"]+)\"").Groups[1].Value);
            Assert.Contains("onclick=\"if (confirm(&quot;Sure?&quot;)) $.inedobm_actionhyperlink(this.href,{refreshOnClose:true});return false;\"", html);
            Assert.Equal(href, ActionHandlerDirective.Create<int, string>(Toggle, 7, "a&b").GetNavigateUrl());

            Request(href);
            Request(HttpUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Match(refresh.ToString(), "href=\"([^\"]+)\"").Groups[1].Value));
            lock (calls)
            {
                Assert.Contains("7:a&b", calls);
                Assert.Contains("refresh 3", calls);
            }
        }
    }
}
