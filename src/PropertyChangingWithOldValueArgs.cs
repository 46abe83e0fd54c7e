/*
 * Adds property-changing event args for Xamarin.Forms. The generic version also carries the value
 * before and after the change, so handlers can compare the two without reading the property
 * themselves.
 */
using Xamarin.Forms;

internal class PropertyChangingWithOldValueArgs : PropertyChangingEventArgs
{
    public PropertyChangingWithOldValueArgs(string propertyName)
        : base(propertyName)
    {
    }
}

internal class PropertyChangingWithOldValueArgs<T> : PropertyChangingWithOldValueArgs
{
    public T OriginalValue
    {
        get;
        private set;
    }

    public T NewValue
    {
        get;
        private set;
    }

    public PropertyChangingWithOldValueArgs(string propertyName, T originalValue, T newValue)
        : base(propertyName)
    {
        OriginalValue = originalValue;
        NewValue = newValue;
    }
}
