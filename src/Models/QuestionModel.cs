/*
 * One test question as deserialized from JSON. Listoptions, imgs, sort and the plain-text content
 * are filled in afterwards by OnLineTestViewModel.
 */
using System.Collections.Generic;

namespace testShell.Models
{
    public class QuestionModel
    {
        public int qId { get; set; }
        public int tId { get; set; }
        public string tqtId { get; set; }
        public int questionsType { get; set; }
        public string content { get; set; }
        /// <summary>
        /// Underscore-separated choice texts, split into Listoptions for types 1 and 2.
        /// </summary>
        public string options { get; set; }
        public string rightAnswer { get; set; }
        public string questionsImg { get; set; }
        public string qparse { get; set; }
        public int sort { get; set; }
        public List<OptionsModel> Listoptions { get; set; }
        public List<ImgModel> imgs { get; set; }
        public string myOption { get; set; }
        public int? UserID { get; set; }
    }
}
