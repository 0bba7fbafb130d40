// Engine stand-in: UnityEngine.Events.UnityAction (Unity's callback delegates with zero to four arguments).
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}
