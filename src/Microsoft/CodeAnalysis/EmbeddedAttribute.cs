/*
 * An empty marker attribute with only a parameterless constructor and no members.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	internal sealed class EmbeddedAttribute : System.Attribute
	{
		public EmbeddedAttribute() { }
	}
}
