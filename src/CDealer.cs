namespace MT5ManagerAPI
{
    internal class CDealer
    {
    }
}
