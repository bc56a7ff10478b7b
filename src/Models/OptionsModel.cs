/*
 * One choice: keyOption letter, its text, and sort holding the question's 0-based index.
 */
namespace testShell.Models
{
    public class OptionsModel
    {
        public string keyOption { get; set; }
        public string valueOption { get; set; }
        public int sort { get; set; }
    }
}
