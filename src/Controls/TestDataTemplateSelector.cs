/*
 * Chooses MultipleQuession for questionsType 2 and SingleQuession for every other value; the cast
 * throws for items that are not QuestionModel.
 */
using testShell.Models;
using Xamarin.Forms;

namespace testShell.Controls
{
    public class TestDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate SingleQuession { get; set; }
        public DataTemplate MultipleQuession { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return ((QuestionModel)item).questionsType == 2 ? MultipleQuession : SingleQuession;
        }
    }
}
