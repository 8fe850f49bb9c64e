namespace NorreTra.Common
{
    /// <summary>
    /// A lot of code uses up/down booleans for mouse buttons. Displaying that to the client doesn't mean too much to them, express it a bit more clearly.
    /// </summary>
    public enum MouseButtonState
    {
        /// <summary>
        /// Up is first, so default(MouseButtonState) is Up (value 0).
        /// </summary>
        Up,
        Down
    }
}
