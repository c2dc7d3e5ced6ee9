/*
 * Declares an empty ConsoleEnum class in the shared Utility namespace.
 */
namespace ProxyTask.Utility
{
    public class ConsoleEnum
    {
    }
}
