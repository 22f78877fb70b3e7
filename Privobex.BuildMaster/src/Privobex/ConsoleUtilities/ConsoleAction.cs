using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// Represents a command that can be invoked from the command line.
    /// </summary>
    public class ConsoleAction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleAction"/> class.
        /// </summary>
        /// <param name="name">The command-line name of the action.</param>
        /// <param name="description">The description of the action.</param>
        /// <param name="action">The delegate to execute when the action is invoked.</param>
        /// <param name="arguments">Arguments that the action takes.</param>
        public ConsoleAction(string name, string description, ConsoleActionDelegate action, params ConsoleArgument[] arguments)
        {
            // An empty name is rejected as well as a null one.
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (action == null)
                throw new ArgumentNullException("action");
            if (arguments == null)
                throw new ArgumentNullException("arguments");

            this.Name = name;
            this.Description = description ?? String.Empty;
            this.Action = action;
            // Copied so that later changes to the caller's array do not alter this action's
            // arguments.
            this.Arguments = Array.AsReadOnly((ConsoleArgument[])arguments.Clone());

            // Until the application supplies global arguments, AllArguments holds only this
            // action's own arguments.
            this.SetGlobalArguments(null);
        }

        /// <summary>
        /// Gets the command-line name of the action.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the description of the action.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the delegate to execute when the action is invoked.
        /// </summary>
        public ConsoleActionDelegate Action { get; private set; }
        /// <summary>
        /// Gets arguments that the action takes.
        /// </summary>
        public ReadOnlyCollection<ConsoleArgument> Arguments { get; private set; }
        /// <summary>
        /// Gets all arguments that the action takes, including parent-level arguments.
        /// </summary>
        /// <remarks>
        /// Call <see cref="SetGlobalArguments"/> on the ConsoleApplication to set 
        /// the global arguments for all actions.
        /// </remarks>
        public MultilevelReadOnlyDictionary<string, ConsoleArgument> AllArguments { get; private set; }

        /// <summary>
        /// Gets the specified argument from this action or the parent application's global arguments.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <returns>The argument with the specified name, or null</returns>
        public ConsoleArgument GetArgument(string name)
        {
            if (String.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            ConsoleArgument arg;
            // Leaves arg null when the name is found neither in this action's arguments nor in the
            // global ones.
            this.AllArguments.TryGetValue(name, out arg);
            return arg;
        }

        /// <summary>
        /// Returns the name and description of the action.
        /// </summary>
        /// <returns>The name and description of the action.</returns>
        public override string ToString()
        {
            if (!String.IsNullOrEmpty(this.Description))
                return this.Name + ": " + this.Description;
            else
                return this.Name;
        }

        /// <summary>
        /// Sets up global arguments as if they were arguments for this action, but with lower priority.
        /// </summary>
        /// <param name="globalArgs">The global args.</param>
        internal void SetGlobalArguments(IDictionary<string, ConsoleArgument> globalArgs)
        {
            // Lookups ignore case, so two arguments whose names differ only in case make Add
            // throw.
            var actionArgs = new Dictionary<string, ConsoleArgument>(this.Arguments.Count, StringComparer.OrdinalIgnoreCase);
            foreach (var a in this.Arguments)
            {
                actionArgs.Add(a.Name, a);
            }

            // Action arguments are the first level, so they shadow global arguments with the same
            // name; a null globalArgs becomes an empty case-insensitive level.
            this.AllArguments = new MultilevelReadOnlyDictionary<string, ConsoleArgument>(actionArgs, globalArgs ?? new Dictionary<string, ConsoleArgument>(0, StringComparer.OrdinalIgnoreCase));
        }
    }
}
