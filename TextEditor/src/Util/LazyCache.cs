using System;

namespace TextEditor.Util
{
  /// <summary>
  /// Provides a lazily initialized wrapper around an immutable data object.
  /// </summary>
  /// <typeparam name="T">The data type.</typeparam>
  internal class LazyCache<T>
  {
    private Func<T> m_getter;
    private T m_value;
    /// <summary>
    /// A separate flag so a null or default result is cached too, and the getter runs only once per
    /// invalidation.
    /// </summary>
    private bool m_hasValue;

    /// <summary>
    /// Initialize a new instance of the <see cref="LazyCache{T}"/> class.
    /// </summary>
    /// <param name="getter">A delegate that returns the initial data value.</param>
    public LazyCache(Func<T> getter)
    {
      m_getter = getter;
    }

    /// <summary>
    /// The cached data.
    /// </summary>
    public T Value
    {
      get
      {
        if (!m_hasValue)
        {
          m_value = m_getter();
          m_hasValue = true;
        }
        return m_value;
      }
    }

    /// <summary>
    /// Invalidates the cached data forcing the next data request to get a new data value from the getter.
    /// </summary>
    public void Invalidate()
    {
      // The old value stays in place until the next read calls the getter again.
      m_hasValue = false;
    }
  }
}
