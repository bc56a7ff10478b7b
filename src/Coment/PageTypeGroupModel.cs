/*
 * One selectable entry: a title, a subtitle and a numeric type id.
 */
namespace testShell.Coment
{
    public class PageTypeGroupModel
    {
        public string Title { get; set; }
        public string SubName { get; set; }
        public int TypeId { get; set; }
    }
}
