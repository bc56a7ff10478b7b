/*
 * A plain record with string fields al and qId and an integer c.
 */
namespace testShell.Models
{
    public class BackModel
    {
        public string al { get; set; }
        public int c { get; set; }
        public string qId { get; set; }
    }
}
