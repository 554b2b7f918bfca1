/// <summary>
/// Analytics payload for using a power-up item.
/// </summary>
public struct UsePowerUpItemEvent
{
    public string powerUpName;
}
