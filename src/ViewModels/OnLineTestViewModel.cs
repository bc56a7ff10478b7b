/*
 * Loads one test paper from the server, prepares each question for display and submits the
 * answers. The constructor starts GetTest without awaiting it, so OnLineTestModel stays null and
 * questionModel stays empty until the response is parsed. After that, questions are added one by
 * one. SubmitTest reuses the stored tId and writes the returned uaId into OnLineTestModel, so
 * GetTest must have succeeded first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using testShell.Coment;
using testShell.Models;

namespace testShell.ViewModels
{
    public class OnLineTestViewModel
    {
        private BaseHttpClient clientl { get; set; }
        private int tId;

        public OnLineTestModel OnLineTestModel { get; set; }
        public ObservableCollection<QuestionModel> questionModel { get; set; }

        public OnLineTestViewModel(int tId, int userID)
        {
            this.tId = tId;
            clientl = new BaseHttpClient();
            questionModel = new ObservableCollection<QuestionModel>();
            // Not awaited: the constructor returns before any data arrives.
            GetTest(userID);
        }

        /// <summary>
        /// 加载试卷：先有 OnLineTestModel，再逐题填入 questionModel
        /// </summary>
        private async void GetTest(int userID)
        {
            string result = await clientl.Execute(() => clientl.httpClient.GetStringAsync(App.HeadUrl + "/test/onlinetest?tId=" + tId + "&UserID=" + userID));
            // Execute gives null on any failed request, which leaves the model null and the list
            // empty.
            if (result == null)
                return;
            OnLineTestModel = JsonConvert.DeserializeObject<OnLineTestModel>(result);
            for (int i = 0; i < OnLineTestModel.dtQuessions.Count; i++)
            {
                QuestionModel qm = OnLineTestModel.dtQuessions[i];
                // sort is 1-based for display, while GetOptions gets the 0-based i.
                qm.sort = i + 1;
                qm.Listoptions = GetOptions(qm.questionsType, qm.options, i);
                qm.imgs = new List<ImgModel>();
                // Image sources are read before Tohtml strips the tags below. Each one gets a
                // fixed host prefix, so /up/a.png becomes that host followed by /up/a.png.
                if (qm.content.Contains("<img"))
                {
                    foreach (string url in HtmlText.GetHtmlImageUrlList(qm.content))
                    {
                        qm.imgs.Add(new ImgModel { ImgUrl = "https://www.quizbank.example" + url });
                    }
                }
                if (qm.questionsImg != null && qm.questionsImg != "")
                {
                    qm.imgs.Add(new ImgModel { ImgUrl = "https://www.quizbank.example" + qm.questionsImg });
                }
                qm.content = HtmlText.Tohtml(qm.content);
                // Added only once every field is set, so bound views see a complete question.
                questionModel.Add(qm);
            }
        }

        /// <summary>
        /// 选项：单选、多选按 _ 分为 A–G，其余为判断题 Y/N；sort 为试题在 dtQuessions 中的序号
        /// </summary>
        private List<OptionsModel> GetOptions(int type, string optionsAll, int index)
        {
            List<OptionsModel> options = new List<OptionsModel>();
            // Types 1 and 2 split on underscores and letter the parts in order: "x_y_z" gives A=x,
            // B=y, C=z. From the eighth part on, the key is empty.
            if (type == 1 || type == 2)
            {
                string[] values = optionsAll.Split('_');
                for (int i = 0; i < values.Length; i++)
                {
                    options.Add(new OptionsModel { keyOption = i < 7 ? ((char)('A' + i)).ToString() : "", valueOption = values[i], sort = index });
                }
            }
            else
            {
                options.Add(new OptionsModel { keyOption = "Y", valueOption = "A.正确", sort = index });
                options.Add(new OptionsModel { keyOption = "N", valueOption = "B.错误", sort = index });
            }
            return options;
        }

        /// <summary>
        /// 交卷，成功后记下 uaId
        /// </summary>
        public async Task<bool> SubmitTest(string answers, string wrongAnswers, int score, int userId)
        {
            string json = JsonConvert.SerializeObject(new { tId = tId, UserID = userId, Answers = answers, YiCuo = wrongAnswers, grade = score });
            StringContent content = new StringContent(json);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            // Null means the request threw; a non-success status also returns false.
            HttpResponseMessage response = await clientl.Execute(() => clientl.httpClient.PostAsync(App.HeadUrl + "/test/submittest", content)).ConfigureAwait(false);
            if (response == null || !response.IsSuccessStatusCode)
                return false;
            string uaId = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            int id;
            // The body must be a bare integer such as 57; anything else returns false and leaves
            // the model unchanged.
            if (!int.TryParse(uaId, out id))
                return false;
            OnLineTestModel.uaId = id;
            return true;
        }
    }
}
