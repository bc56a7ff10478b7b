/*
 * A question list under one typeName, with integer wrongCount and qCount totals.
 */
using System.Collections.Generic;

namespace testShell.Models
{
    public class WrongQuestionModel
    {
        public List<QuestionModel> QuestionDt { get; set; }
        public string typeName { get; set; }
        public int wrongCount { get; set; }
        public int qCount { get; set; }
    }
}
