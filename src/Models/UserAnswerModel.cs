/*
 * Holds an Answers string and a grade, both kept as text.
 */
namespace testShell.Models
{
    public class UserAnswerModel
    {
        public string Answers { get; set; }
        public string grade { get; set; }
    }
}
