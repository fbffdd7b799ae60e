/*
 * Checks two input behaviours: a prompt string is split into a message, keywords and a default,
 * and a context menu's MenuItems views share their contents.
 */
using System;
using System.Linq;
using NordaRia.EditorInput;
using NordaRia.Windows;
using Xunit;

namespace acad_bimtools.Tests.NordaRia
{
    public class PromptAndMenuTests
    {
        [Fact]
        public void KeywordPromptIsParsedIntoMessageKeywordsAndDefault()
        {
            // The test expects global names from the second argument in order, local names from
            // the bracket list, and the default from the angle-bracket part.
            var options = new PromptDoubleOptions("Room height [Low/High/eXact(X)] <High>", "L H X");

            Assert.Equal("Room height", options.Message);
            Assert.Equal(new[] { "L", "H", "X" }, options.Keywords.Select(k => k.GlobalName));
            Assert.Equal(new[] { "Low", "High", "X" }, options.Keywords.Select(k => k.LocalName));
            Assert.Equal("H", options.Keywords.Default);
            // Two bracketed names against one global name are expected to be rejected.
            Assert.Throws<ArgumentException>(() => options.SetMessageAndKeywords("Room height [Low/High]", "L"));
        }

        [Fact]
        public void ItemAddedThroughOneMenuItemsViewShowsInEveryOther()
        {
            var menu = new ContextMenuExtension();
            // MenuItems is read twice, so an item added through one view must appear in the other.
            MenuItemCollection first = menu.MenuItems, second = menu.MenuItems;
            var item = new MenuItem { Text = "Room tag" };

            first.Add(item);

            // Assert.Single also checks that the item was added only once.
            Assert.Same(item, Assert.Single(second));
            Assert.Same(item, second[0]);
            Assert.True(menu.MenuItems.Contains(item));
        }
    }
}
