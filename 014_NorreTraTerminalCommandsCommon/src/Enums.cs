using System;

namespace NorreTra.TerminalCommands.Common
{
    /// <summary>
    /// Undefined is the zero default, so an unset field reads as Undefined.
    /// </summary>
    public enum ParseType
    {
        Undefined = 0,
        Position,
        Token
    }


    //Type of the data to be validated
    public enum DataValidation
    {
        None = 0,
        ValidFileName,
        ValidPathName
    }

}
