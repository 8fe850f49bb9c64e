/*
 * Extension methods that let any object fetch a logger, either by its type or by an explicit name.
 */
namespace NorreTra.Common.Logging
{
  public static class GenericLoggingExtensions
  {
    public static ILogger Log<T>(this T thing)
    {
      // T is the compile-time type, so a derived object held in a base-typed variable gets the
      // base type's logger.
      ILogger logger = LogManager.GetLogger<T>();
      return logger;
    }

    public static ILogger Log<T>(this T callingClass, string name)
    {
      ILogger logger = LogManager.GetLoggerByName(name);
      return logger;
    }
  }
}
