/*
 * Holds a nullable ReadOnly flag, initialised to false and marked as used implicitly.
 */
using JetBrains.Annotations;

namespace ServerSync;

internal class ConfigurationManagerAttributes
{
	[UsedImplicitly] public bool? ReadOnly = false;
}
