namespace SyleNia
{
    internal interface IPositionSource
    {
        long GetPosition();
    }
}
