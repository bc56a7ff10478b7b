/*
 * A list of PageTypeGroupModel items that also carries its own Title and SubName.
 */
using System.Collections.Generic;

namespace testShell.Coment
{
    public class ListPageTypeBinding : List<PageTypeGroupModel>
    {
        public string Title { get; set; }
        public string SubName { get; set; }
    }
}
