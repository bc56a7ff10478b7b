/*
 * One grade record; uaId, grade and answerStartTime are all kept as strings.
 */
namespace testShell.Models
{
    public class MyGradesModel
    {
        public string uaId { get; set; }
        public string grade { get; set; }
        public string answerStartTime { get; set; }
        public string testName { get; set; }
    }
}
