/*
 * A test's name, cashMoeny and typeFenShu, all kept as strings.
 */
namespace testShell.Models
{
    public class TestModel
    {
        public string testName { get; set; }
        public string cashMoeny { get; set; }
        public string typeFenShu { get; set; }
    }
}
