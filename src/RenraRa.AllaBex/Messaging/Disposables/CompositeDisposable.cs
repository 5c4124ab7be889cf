namespace RenraRa.AllaBex.Messaging.Disposables;

/// <summary>Disposes a group of items together.</summary>
public sealed class CompositeDisposable : IDisposable {
    private readonly List<IDisposable> items = new();

    public void Add ( IDisposable item ) {
        lock ( items ) {
            items.Add( item );
        }
    }

    /// <summary>Disposes every item and empties the group.</summary>
    public void Clear () {
        IDisposable[] current;
        lock ( items ) {
            current = items.ToArray();
            items.Clear();
        }

        foreach ( var item in current ) {
            item.Dispose();
        }
    }

    public void Dispose () => Clear();
}

public static class CompositeDisposableExtensions {
    public static T DisposeWith<T> ( this T disposable, CompositeDisposable disposables ) where T : IDisposable {
        disposables.Add( disposable );
        return disposable;
    }
}
