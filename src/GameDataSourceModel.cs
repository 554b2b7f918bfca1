using System;

/// <summary>
/// The game values a level starts from. GlobalManager keeps the global one; a level works on a
/// copy (inGamePlay set) that IDataModifiers change, and goes back to its level-start snapshot by
/// CopyClone.
/// </summary>
[Serializable]
public class GameDataSourceModel
{
    public bool inGamePlay;

    public GameDataSourceModel Clone()
    {
        return (GameDataSourceModel)MemberwiseClone();
    }

    /// <summary>
    /// Takes the values of the source. inGamePlay is the copy's own and stays as set; the model
    /// holds no other value yet.
    /// </summary>
    public void CopyClone(GameDataSourceModel source)
    {
    }
}
