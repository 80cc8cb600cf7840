using System;

/// <summary>Tutorial focus targets of the social screen, in enum order.</summary>
public class SocialScreenButtonController : MenuButtonController
{
    public enum SocialScreenElement
    {
        Home,
        Back,
        Customize,
    }

    public SocialScreenButtonController()
    {
        foreach (string name in Enum.GetNames(typeof(SocialScreenElement)))
        {
            elements.Add(new MenuElement(name, null));
        }
    }

    /// <summary>Leaves only the Home element usable, so the tutorial can only go home.</summary>
    public void OnlyAllowHome()
    {
        for (int i = 0; i < elements.Count; i++)
        {
            if (elements[i].element) elements[i].element.interactable = i == (int)SocialScreenElement.Home;
        }
    }

    public void UnblockButtons()
    {
        foreach (MenuElement menuElement in elements)
        {
            if (menuElement.element) menuElement.element.interactable = true;
        }
    }
}
