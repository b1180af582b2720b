namespace SyleNia
{
    internal interface IValueStore
    {
        void SetValue(object value);

        object GetValue();

        string GetName();

        int GetIndex();
    }
}
