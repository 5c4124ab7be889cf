/*
 * Wraps an action so that it runs each time Dispose is called. A null action makes Dispose do
 * nothing, and Empty is a shared instance that also does nothing.
 */
namespace RenraRa.AllaBex.Devices.Infrastructure;

public sealed class Disposable : IDisposable
{
    private readonly Action disposeAction;

    public Disposable(Action disposeAction)
    {
        this.disposeAction = disposeAction;
    }

    public static readonly IDisposable Empty = new Disposable(() => { });

    public void Dispose()
    {
        disposeAction?.Invoke();
    }
}
