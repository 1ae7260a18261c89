namespace ReduxStyleStatus{

    /// <summary>
    /// A reducer changes one part of the store; GameStatusManager keeps them by class name.
    /// </summary>
    public interface IReducer{
        GameStatusBase GetTargetStatus();
    }
}
