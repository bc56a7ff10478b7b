/*
 * Pairs Title and SubName with a list property, where ListPageTypeBinding is itself the list.
 */
using System.Collections.Generic;

namespace testShell.Coment
{
    public class ListPageTypeGroup
    {
        public string Title { get; set; }
        public string SubName { get; set; }
        public List<PageTypeGroupModel> list { get; set; }
    }
}
