/*
 * Hands out loggers keyed either by a Type or by a name string.
 */
using System;

namespace NorreTra.Common.Logging
{
    public interface ILogManager
    {
        ILogger GetLogger(Type type);
        ILogger GetLogger(String name);
    }
}
