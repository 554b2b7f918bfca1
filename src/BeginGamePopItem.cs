using System;

/// <summary>
/// Popups already shown since the game began; no member is named in code.
/// </summary>
[Flags]
public enum BeginGamePopItem
{
}
