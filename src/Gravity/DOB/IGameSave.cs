namespace Gravity.DOB
{
    /// <summary>
    /// One save format version: loads its documents, upgrades them from the previous version and
    /// hands the result to DatabaseService.
    /// </summary>
    public interface IGameSave
    {
        string VersionString { get; }
        void Load();
        bool Update(IGameSave last);
        void Setup();
    }
}
