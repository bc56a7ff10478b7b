/*
 * Links a UserID to a tId and a qId, all of them integers.
 */
namespace testShell.Models
{
    public class MyDataModel
    {
        public int UserID { get; set; }
        public int tId { get; set; }
        public int qId { get; set; }
    }
}
