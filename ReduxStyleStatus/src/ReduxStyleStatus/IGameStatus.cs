namespace ReduxStyleStatus{

    /// <summary>
    /// Marks a part of the store (GameStatusBase). Nothing is called through it.
    /// </summary>
    public interface IGameStatus{
    }
}
