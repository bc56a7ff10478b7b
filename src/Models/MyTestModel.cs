/*
 * A test's tId and testName, with Isdefault held as a string.
 */
namespace testShell.Models
{
    public class MyTestModel
    {
        public int tId { get; set; }
        public string testName { get; set; }
        public string Isdefault { get; set; }
    }
}
