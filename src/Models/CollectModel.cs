/*
 * Groups a list of QuestionModel items under one typeName string.
 */
using System.Collections.Generic;

namespace testShell.Models
{
    public class CollectModel
    {
        public List<QuestionModel> question { get; set; }
        public string typeName { get; set; }
    }
}
