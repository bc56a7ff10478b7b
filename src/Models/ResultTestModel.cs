/*
 * Holds a list of UserAnswerModel entries alongside a list of questions.
 */
using System.Collections.Generic;

namespace testShell.Models
{
    public class ResultTestModel
    {
        public List<UserAnswerModel> uAnswer { get; set; }
        public List<QuestionModel> Quessions { get; set; }
    }
}
