/*
 * Checks that CloseTabPage does nothing without a current tab control, and otherwise removes the
 * current page unless it is the control's first page.
 */
using System.Windows.Forms;
using CommonUtil;
using Xunit;

public class ArgsTests
{
    [Fact]
    public void CloseTabPageNeverClosesTheFirstPage()
    {
        Args args = new Args();
        args.CloseTabPage();
        TabControl tabs = new TabControl();
        TabPage first = new TabPage("first");
        TabPage second = new TabPage("second");
        tabs.TabPages.Add(first);
        tabs.TabPages.Add(second);
        args.CurrentTabPage = second;
        // The page belongs to tabs, but CurrentTabControl is still unset, so nothing is removed.
        args.CloseTabPage();
        Assert.Equal(2, tabs.TabPages.Count);

        args.CurrentTabControl = tabs;
        args.CurrentTabPage = first;
        args.CloseTabPage();
        Assert.Equal(2, tabs.TabPages.Count);
        args.CurrentTabPage = second;
        args.CloseTabPage();
        Assert.Single(tabs.TabPages);
        Assert.Same(first, tabs.TabPages[0]);
    }
}
