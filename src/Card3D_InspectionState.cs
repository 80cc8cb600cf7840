/// <summary>
/// Parameterless, void-returning delegate type, so any callback stored in it receives no arguments
/// and returns nothing.
/// </summary>
public delegate void SendResponse();
