/*
 * Provides the recipe's setup form: a provider-type list built from loaded assemblies plus two
 * connection strings, which CreateFromForm copies into a new DatabaseExampleRecipe. The test
 * button calls ValidateDbs(false), which only checks that the provider works and both connections
 * open. Saving triggers ValidateDbs(true), which also rejects databases already initialized and
 * then initializes both. Either way an exception becomes a message, so a successful save leaves
 * both databases initialized before the recipe runs its scripts.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Privobex.BuildMaster;
using Privobex.BuildMaster.Extensibility.Providers;
using Privobex.BuildMaster.Extensibility.Providers.Database;
using Privobex.BuildMaster.Web.Controls.Extensions;
using Privobex.Web.Controls;
using Privobex.Web.Controls.ButtonLinks;
using Privobex.Web.Controls.SimpleHtml;
using BMControls = Privobex.BuildMaster.Web.Controls;

namespace Privobex.BuildMasterExtensions.Tutorials.Database
{
    internal sealed class DatabaseExampleRecipeEditor : RecipeEditorBase
    {
        private DropDownList ddlProviderTypes;
        private ValidatingTextBox txtConnectionString1;
        private ValidatingTextBox txtConnectionString2;
        private PostBackButtonLink btnTest;
        private BMControls.InfoBox ctlTestInfo;

        public DatabaseExampleRecipeEditor()
        {
            // Hooks save-time validation so that every save passes through ValidateDbs(true).
            this.ValidateBeforeSave += this.DatabaseExampleRecipeEditor_ValidateBeforeSave;
        }

        public override Privobex.BuildMaster.Extensibility.Recipes.RecipeBase CreateFromForm()
        {
            // Makes sure the child controls exist before their values are read, since
            // CreateFromForm may run before the control tree is built.
            this.EnsureChildControls();

            return new DatabaseExampleRecipe
            {
                ConnectionString1 = this.txtConnectionString1.Text,
                ConnectionString2 = this.txtConnectionString2.Text,
                DatabaseProviderType = Type.GetType(this.ddlProviderTypes.SelectedValue)
            };
        }

        protected override void CreateChildControls()
        {
            this.ddlProviderTypes = new DropDownList();
            // The placeholder's empty value is what ValidateDbs rejects as "no provider selected".
            this.ddlProviderTypes.Items.Add(new ListItem { Text = "(select)", Value = string.Empty});
            // Dynamic assemblies are skipped because GetExportedTypes does not support them. The
            // item value is the assembly-qualified name, so Type.GetType can resolve the type
            // later, and the display text is the attribute's name.
            this.ddlProviderTypes.Items.AddRange(
                (from a in AppDomain.CurrentDomain.GetAssemblies()
                 where !a.IsDynamic
                 from t in a.GetExportedTypes()
                 where
                    !t.IsAbstract
                    && t.IsSubclassOf(typeof(DatabaseProviderBase))
                    && typeof(IChangeScriptProvider).IsAssignableFrom(t)
                    && t.GetCustomAttribute<ProviderPropertiesAttribute>() != null
                 select new ListItem { Text = t.GetCustomAttribute<ProviderPropertiesAttribute>().Name, Value = t.AssemblyQualifiedName }).ToArray()
            );
            this.txtConnectionString1 = new ValidatingTextBox { Required = true, Width = 300 };
            this.txtConnectionString2 = new ValidatingTextBox { Required = true, Width = 300 };

            this.btnTest = new PostBackButtonLink { InnerText = "Text Connection", Class = "buttonMinor"};
            // Clears the earlier result, then shows success or the exception message. It passes
            // false, so testing never initializes a database.
            this.btnTest.Click += (_s, _e) =>
            {
                this.ctlTestInfo.Controls.Clear();

                try
                {
                    this.ValidateDbs(false);
                    this.ctlTestInfo.BoxType = BMControls.InfoBox.InfoBoxTypes.Success;
                    this.ctlTestInfo.Controls.Add(new P("Connections successful."));
                }
                catch (Exception ex)
                {
                    this.ctlTestInfo.BoxType = BMControls.InfoBox.InfoBoxTypes.Error;
                    this.ctlTestInfo.Controls.Add(new P("Unable to connect: " + ex.Message));
                }
            };

            // Shows the untested warning until the test button replaces it.
            this.ctlTestInfo = new BMControls.InfoBox { BoxType = BMControls.InfoBox.InfoBoxTypes.Warning };
            this.ctlTestInfo.Controls.Add(new P("The database connections have not been tested."));

            this.Controls.Add(
                new BMControls.FormFieldGroup(
                    "Database Type",
                    "Select the type of database to connect to. Note that, depending on the database type selected, certain components must be installed.",
                    false,
                    new BMControls.StandardFormField("Database Type:", this.ddlProviderTypes)
                ),
                new BMControls.FormFieldGroup(
                    "Connection Strings",
                    "Enter the database-specific connection strings that will be used by databases for the specified environments. The connection strings should point to two different, newly-created databases.",
                    false,
                    new BMControls.StandardFormField("Connection String for Environment 1:", this.txtConnectionString1),
                    new BMControls.StandardFormField("Connection String for Environment 2:", this.txtConnectionString2)
                ),
                new BMControls.FormFieldGroup(
                    "Test Connection",
                    "If the databases cannot be accessed, the example application and change scripts will be created. Once created, the database connections can be modified later as needed.",
                    true,
                    new BMControls.StandardFormField(string.Empty, this.ctlTestInfo),
                    new BMControls.StandardFormField(string.Empty, this.btnTest)
                )
            );
        }

        /// <summary>
        /// Checks run in order: provider selected, both strings non-blank, provider available, then
        /// each connection validated. The first failure throws, and callers turn its message into
        /// feedback.
        /// </summary>
        private void ValidateDbs(bool initialize)
        {
            string selectedProvider = this.ddlProviderTypes.SelectedValue;
            if (string.IsNullOrWhiteSpace(selectedProvider))
                throw new InvalidOperationException("No database provider selected.");
            if (string.IsNullOrWhiteSpace(this.txtConnectionString1.Text))
                throw new InvalidOperationException("Connection String 1 is blank.");
            if (string.IsNullOrWhiteSpace(this.txtConnectionString2.Text))
                throw new InvalidOperationException("Connection String 2 is blank.");

            //create provider objects
            var dbProvider1 = (DatabaseProviderBase)Activator.CreateInstance(Type.GetType(selectedProvider));
            // Availability is checked only on the first instance; both instances come from the
            // same type.
            if (!dbProvider1.IsAvailable())
                throw new InvalidOperationException("The selected database provider is not avaiable on this machine.");

            dbProvider1.ConnectionString = this.txtConnectionString1.Text;
            dbProvider1.ValidateConnection();

            var dbProvider2 = (DatabaseProviderBase)Activator.CreateInstance(Type.GetType(selectedProvider));
            dbProvider2.ConnectionString = this.txtConnectionString2.Text;
            dbProvider2.ValidateConnection();

            // Both databases are checked for earlier initialization before either is initialized.
            // A used database 2 therefore stops the save before database 1 is changed.
            if (initialize)
            {
                //we won't actually do anything to the databases here (such as empty the database or verify there are no tables); it's the user's responsibility
                if (((IChangeScriptProvider)dbProvider1).IsDatabaseInitialized())
                    throw new InvalidOperationException("Database 1 has already been initialized and used by BuildMaster. This could lead to unexpected results.");
                if (((IChangeScriptProvider)dbProvider2).IsDatabaseInitialized())
                    throw new InvalidOperationException("Database 2 has already been initialized and used by BuildMaster. This could lead to unexpected results.");

                //will create the table BuildMaster uses.
                ((IChangeScriptProvider)dbProvider1).InitializeDatabase();
                ((IChangeScriptProvider)dbProvider2).InitializeDatabase();
            }
        }

        /// <summary>
        /// Any failure marks the save as an Error with the exception text. Success leaves the event
        /// arguments untouched.
        /// </summary>
        private void DatabaseExampleRecipeEditor_ValidateBeforeSave(object sender, ValidationEventArgs<Privobex.BuildMaster.Extensibility.Recipes.RecipeBase> e)
        {
            try
            {
                this.ValidateDbs(true);
            }
            catch (Exception ex)
            {
                e.ValidLevel = ValidationLevel.Error;
                e.Message = "Unable to connect: " + ex.Message;
            }
        }
    }
}
