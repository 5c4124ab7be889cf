/*
 * Hands disposables to an owner. DisposeWith returns its argument, so a value can be registered
 * and assigned in one expression.
 */
namespace RenraRa.AllaBex.Devices;

public static class DisposableOwnerExtensions {

    public static T DisposeWith<T> ( this T disposable,IDisposableOwner disposables ) where T : IDisposable {
        disposables.RegisterDisposable(disposable);
        return disposable;
    }

    public static void RegisterDisposables ( this IDisposableOwner owner, params IDisposable[] disposables ) {
        // Registers the disposables in array order; an empty call registers nothing.
        foreach ( var disposable in disposables ) {
            owner.RegisterDisposable( disposable );
        }
    }
}
