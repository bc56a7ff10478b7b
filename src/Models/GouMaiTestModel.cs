/*
 * A plain record with tId, testName, the cashMoeny string and the coun count.
 */
namespace testShell.Models
{
    public class GouMaiTestModel
    {
        public int tId { get; set; }
        public string testName { get; set; }
        public string cashMoeny { get; set; }
        public int coun { get; set; }
    }
}
