using System;

namespace Privobex.Web.DP
{
    /// <summary>
    /// A computed property based on other expressions.
    /// It will be computed on the JavaScript side using Knockout..
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited=false, AllowMultiple=false)]
    public sealed class DpComputedAttribute : Attribute
    {
        /// <summary>
        /// The expression becomes the body of a JavaScript function built in getComputeds, so it
        /// has to include its own return statement.
        /// </summary>
        private readonly string expression;

        public DpComputedAttribute(string expression)
        {
            this.expression = expression;
        }
        
        public string Expression
        {
            get
            {
                return this.expression;
            }
        }
    }
}
