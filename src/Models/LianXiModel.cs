/*
 * Carries a QuestionModel list and a BackModel list, together with typeName and a NextId string.
 */
using System.Collections.Generic;

namespace testShell.Models
{
    public class LianXiModel
    {
        public List<QuestionModel> Question { get; set; }
        public List<BackModel> BackModel { get; set; }
        public string typeName { get; set; }
        public string NextId { get; set; }
    }
}
