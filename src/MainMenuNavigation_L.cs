/// <summary>
/// Same navigation behaviour as the base class, kept as a separate type for another screen
/// configuration.
/// </summary>
public class MainMenuNavigation_L : MainMenuNavigation_P { } // end class
