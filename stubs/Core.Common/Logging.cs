// Stand-in for the host application's logging contract (Zensaro.Core.Common).
using System;

namespace Zensaro.Core.Common
{
    public enum Category
    {
        Exception
    }

    public enum Severity
    {
        Error
    }

    public interface ILogger
    {
        void Write(Exception exception, Severity severity, string message);

        void Write(string message, Category category, Severity severity);
    }
}
