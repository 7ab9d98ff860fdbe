namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// One resource that a permission can be scoped to, such as a team.
/// </summary>
public record ResourceKey(ResourceType ResourceType, string ResourceId);
