/*
 * Deserialized paper for one test run; OnLineTestViewModel numbers its dtQuessions and later
 * stores the returned uaId here.
 */
using System.Collections.Generic;

namespace testShell.Models
{
    public class OnLineTestModel
    {
        public int CountQuestions { get; set; }
        public int huiCount { get; set; }
        public List<QuestionModel> dtQuessions { get; set; }
        public List<TestModel> dtTest { get; set; }
        public int uaId { get; set; }
    }
}
