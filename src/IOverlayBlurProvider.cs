/// <summary>
/// Blur overlay contract with a settable OverlayAnimations reference and parameterless calls to
/// open and close the blur.
/// </summary>
public interface IOverlayBlurProvider
{
    public OverlayAnimations OverlayAnimationsProvider { get; set; }
    public void OpenBlur();
    public void CloseBlur();
}
