/// <summary>
/// A contract for objects that apply their changes to a GameDataSourceModel.
/// </summary>
public interface IDataModifier {
    void Modify(GameDataSourceModel sourceModel);
}
