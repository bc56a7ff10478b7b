/*
 * Unit checks of the HTML helpers and the two template selectors, run directly on hand-built
 * input. The selector checks pass null as the container and compare with Assert.Same, so a
 * selector must return the very instance set on its property.
 */
using testShell.Coment;
using testShell.Controls;
using testShell.Models;
using Xamarin.Forms;
using Xunit;

namespace testShell.Tests
{
    public class HtmlAndSelectorTests
    {
        [Fact]
        public void Html_images_are_listed_in_order_and_the_text_keeps_no_tags()
        {
            // Mixes tag case, quote style and closed and unclosed img tags. The list must hold
            // both src values in document order; the text drops every tag, &amp; becomes &, and
            // </p> with <br/> leave two line breaks.
            string html = "<p>看图<img src=\"/imgs/a.png\" /> 和 <IMG alt='b' SRC='/imgs/b.png'>&amp;选择</p><br/>第二行";
            Assert.Equal(new[] { "/imgs/a.png", "/imgs/b.png" }, HtmlText.GetHtmlImageUrlList(html));
            Assert.Equal("看图 和 &选择\n\n第二行", HtmlText.Tohtml(html));
            Assert.Empty(HtmlText.GetHtmlImageUrlList("没有图片"));
        }

        [Fact]
        public void Exam_questions_of_type_2_take_the_multiple_template()
        {
            var single = new DataTemplate(typeof(Label));
            var multiple = new DataTemplate(typeof(Label));
            var selector = new TestDataTemplateSelector { SingleQuession = single, MultipleQuession = multiple };
            // Only type 2 takes the multiple template; 1 and 5 fall back to the single one.
            Assert.Same(multiple, selector.SelectTemplate(new QuestionModel { questionsType = 2 }, null));
            Assert.Same(single, selector.SelectTemplate(new QuestionModel { questionsType = 1 }, null));
            Assert.Same(single, selector.SelectTemplate(new QuestionModel { questionsType = 5 }, null));
        }

        [Fact]
        public void Results_are_right_marked_right_or_wrong()
        {
            var yiHui = new DataTemplate(typeof(Label));
            var right = new DataTemplate(typeof(Label));
            var error = new DataTemplate(typeof(Label));
            var selector = new ResultDataTemplateSelector { RightAnswerYiHui = yiHui, RightAnswer = right, ErrorAnswer = error };
            Assert.Same(right, selector.SelectTemplate(new QuestionModel { myOption = "AC", rightAnswer = "AC" }, null));
            // The same matching answer gives the yiHui template once UserID is 3, so picking a
            // right template rests on more than the answer.
            Assert.Same(yiHui, selector.SelectTemplate(new QuestionModel { myOption = "A", rightAnswer = "A", UserID = 3 }, null));
            Assert.Same(error, selector.SelectTemplate(new QuestionModel { myOption = "B", rightAnswer = "A", UserID = 3 }, null));
        }
    }
}
