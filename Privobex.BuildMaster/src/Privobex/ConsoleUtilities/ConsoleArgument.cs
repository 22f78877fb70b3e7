using System;

namespace Privobex.ConsoleUtilities
{
    /// <summary>
    /// Represents an argument being passed to a ConsoleAction.
    /// </summary>
    public sealed class ConsoleArgument
    {
        private string value;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleArgument"/> class.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <param name="description">The description of the argument.</param>
        /// <param name="defaultValue">The default value of the argument, or null if there is no default value.</param>
        /// <param name="required">Boolean indicating whether the argument is required.</param>
        public ConsoleArgument(string name, string description, string defaultValue, bool required)
        {
            this.Name = name;
            this.Description = description;
            this.Required = required;
            this.DefaultValue = defaultValue;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleArgument"/> class.  The argument will be required.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <param name="description">The description of the argument.</param>
        /// <param name="defaultValue">The default value of the argument, or null if there is no default value.</param>
        public ConsoleArgument(string name, string description, string defaultValue)
            : this(name, description, defaultValue, true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleArgument"/> class.  The argument will be required, with no default value.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <param name="description">The description of the argument.</param>
        public ConsoleArgument(string name, string description)
            : this(name, description, null, true)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ConsoleArgument"/> class.  The argument will have no default value.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <param name="description">The description of the argument.</param>
        /// <param name="required">Boolean indicating whether the argument is required.</param>
        public ConsoleArgument(string name, string description, bool required)
            : this(name, description, null, required)
        {
        }

        /// <summary>
        /// Gets the name of the argument.
        /// </summary>
        public string Name { get; private set; }
        /// <summary>
        /// Gets the description of the argument.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets a boolean value indicating whether the argument is required.
        /// </summary>
        public bool Required { get; private set; }
        /// <summary>
        /// Gets the default value of the argument, or null if there is no default value.
        /// </summary>
        public string DefaultValue { get; private set; }
        /// <summary>
        /// Gets or sets the value of the argument.
        /// </summary>
        public string Value
        {
            // A value that was never set, or was set to null, falls back to DefaultValue, which
            // may itself be null. An empty string set explicitly is kept and does not fall back.
            get { return this.value ?? this.DefaultValue; }
            // Only code in this assembly can assign a value; callers outside read it back through
            // this getter.
            internal set { this.value = value; }
        }
    }
}
