namespace ObreRelServer
{
    public static partial class Api
    {
        static void ChatRoutes() { }
    }
}
