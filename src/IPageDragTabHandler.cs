/*
 * Given the previous tab, the newly pressed tab and the default action, the implementer returns
 * whether it handles the press.
 */
using System;

public interface IPageDragTabHandler
{
    public bool WillHandleTabPress(PageDragTab previousTab, PageDragTab newlyPressedTab, Action defaultTabAction);
}
