using System;

namespace Microsoft.CodeAnalysis { internal sealed class EmbeddedAttribute : Attribute { } }
namespace System.Runtime.CompilerServices { internal sealed class IsReadOnlyAttribute : Attribute { } }
