/*
 * Wraps an Action<T> as an ICallable that passes the first argument to the action.
 */
using System;
using Boo.Lang;

public class CallableAction<T> : ICallable
{
    private readonly Action<T> action;

    public CallableAction(Action<T> action)
    {
        this.action = action;
    }

    public object Call(object[] args)
    {
        T arg = default(T);
        // A missing first argument, or one of the wrong type, is passed as default(T).
        if (args != null && args.Length > 0 && args[0] is T) arg = (T)args[0];
        this.action(arg);
        return null;
    }
}
