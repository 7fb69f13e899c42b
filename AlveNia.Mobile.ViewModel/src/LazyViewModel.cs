/*
 * Holds one lazily built instance from a factory. Value and Reset share one lock, so Reset can
 * dispose a created instance and swap in a fresh Lazy that rebuilds on the next access.
 */
namespace AlveNia.Mobile.ViewModel;

/// <summary>
/// LazyViewModel with cleanup on reset
/// </summary>
public class LazyViewModel<T> where T : class
{
    private readonly Func<T> _factory;
    private Lazy<T> _lazyInstance;
    private readonly object _lock = new object();

    public LazyViewModel(Func<T> factory)
    {
        _factory = factory ?? throw new ArgumentNullException(nameof(factory));
        _lazyInstance = new Lazy<T>(_factory);
    }

    public T Value
    {
        get
        {
            lock (_lock)
            {
                return _lazyInstance.Value;
            }
        }
    }

    public bool IsCreated => _lazyInstance.IsValueCreated;

    public void Reset()
    {
        lock (_lock)
        {
            // Dispose if it implements IDisposable
            if (_lazyInstance.IsValueCreated)
            {
                if (_lazyInstance.Value is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
            // Reusing the stored factory means the next Value read builds a new instance.
            _lazyInstance = new Lazy<T>(_factory);
        }
    }
}
