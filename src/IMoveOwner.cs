/// <summary>
/// A contract exposing a movement scale factor.
/// </summary>
public interface IMoveOwner  {
    float MoveScale { get; }
}
