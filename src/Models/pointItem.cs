/*
 * A row with tId, tqtId, nullable qId and typeName, the integers all and count, and baifen as both
 * a number and text.
 */
namespace testShell.Models
{
    public class pointItem
    {
        public int tId { get; set; }
        public int tqtId { get; set; }
        public int? qId { get; set; }
        public string typeName { get; set; }
        public int all { get; set; }
        public int count { get; set; }
        public double baifen { get; set; }
        public string baifenStr { get; set; }
    }
}
