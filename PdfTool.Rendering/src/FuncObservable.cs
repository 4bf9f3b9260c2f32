/*
 * Helpers for building observables: one that runs a delegate on each subscription, a disposable
 * that cancels and then disposes a token source, and a shared disposable that does nothing.
 */
namespace PdfTool.Rendering;

internal sealed class FuncObservable<T>(Func<IObserver<T>, IDisposable> subscribe) : IObservable<T>
{
    public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
}

internal sealed class CancelOnDispose(CancellationTokenSource cts) : IDisposable
{
    public void Dispose()
    {
        // Cancels before disposing, so work still holding the token sees the cancellation.
        cts.Cancel();
        cts.Dispose();
    }
}

internal sealed class NoopDisposable : IDisposable
{
    public static readonly NoopDisposable Instance = new();
    private NoopDisposable() { }
    public void Dispose() { }
}
