/*
 * Picks the result template for a question: wrong answer, right answer, or right answer with a
 * UserID set.
 */
using testShell.Models;
using Xamarin.Forms;

namespace testShell.Controls
{
    public class ResultDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate RightAnswerYiHui { get; set; }
        public DataTemplate RightAnswer { get; set; }
        public DataTemplate ErrorAnswer { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            QuestionModel qm = (QuestionModel)item;
            // Answers are compared as exact strings, so the same letters in a different order
            // count as wrong.
            if (qm.myOption != qm.rightAnswer)
                return ErrorAnswer;
            // 答对且已标记已会
            return qm.UserID.HasValue ? RightAnswerYiHui : RightAnswer;
        }
    }
}
