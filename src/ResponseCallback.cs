/// <summary>
/// Adapts a typed handler to ICallable: Call casts its first argument to
/// NetworkManager.APIResponse, passes it to the handler and returns null.
/// </summary>
public class ResponseCallback : Boo.Lang.ICallable
{
    private System.Action<NetworkManager.APIResponse> handler;

    public ResponseCallback(System.Action<NetworkManager.APIResponse> handler)
    {
        this.handler = handler;
    }

    public object Call(object[] args)
    {
        handler((NetworkManager.APIResponse)args[0]);
        return null;
    }
}
