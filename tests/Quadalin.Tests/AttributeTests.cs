/*
 * xUnit tests that compare the full ToString text of AuthorAttribute and BugFixAttribute, with and
 * without their optional property set.
 */
using Quadalin.Attributes;
using Xunit;

namespace Quadalin.Tests
{
    public class AttributeTests
    {
        [Fact]
        public void AuthorShowsItsVersionOnlyWhenGiven()
        {
            Assert.Equal("Author: Jane Doe   Version: not specified", new AuthorAttribute("Jane Doe").ToString());
            Assert.Equal("Author: Jane Doe   Version: 2", new AuthorAttribute("Jane Doe") { Version = 2 }.ToString());
        }

        [Fact]
        public void BugFixShowsItsCommentOnlyWhenItHasText()
        {
            // A comment of only whitespace counts as no comment and is shown as "none".
            Assert.Equal("Bug ID: 7   Programmer Name: Sam   Date: 2020-01-31   Additional Comments: none",
                new BugFixAttribute(7, "Sam", "2020-01-31") { Comment = "  " }.ToString());
            Assert.Equal("Bug ID: 7   Programmer Name: Sam   Date: 2020-01-31   Additional Comments: off by one",
                new BugFixAttribute(7, "Sam", "2020-01-31") { Comment = "off by one" }.ToString());
        }
    }
}
