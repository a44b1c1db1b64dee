/*
 * Builds ApplicationExceptions whose messages come from string.Format, with an optional inner
 * exception kept as the cause.
 */
using System;

internal class FormattedException : ApplicationException
{
    /// <summary>
    /// No formatting runs here, so braces in the message stay literal.
    /// </summary>
    public FormattedException(string message)
        : base(message)
    {
    }

    public FormattedException(string format, params object[] args)
        : base(string.Format(format, args))
    {
    }

    public FormattedException(Exception innerException, string format, params object[] args)
        : base(string.Format(format, args), innerException)
    {
    }
}
