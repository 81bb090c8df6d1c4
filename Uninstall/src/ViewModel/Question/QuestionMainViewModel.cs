/*
 * Runs the uninstall questionnaire. It builds seven question models and wires their check events
 * so that Submit is enabled while any question is checked and the buy offer shows only while
 * question five is checked. On submit it builds an "%26"-separated answer string, sends text
 * feedback for questions one to four, and posts the survey form. It then logs two tracing events
 * and switches the main window to the uninstalling view. OnBuy opens a localized discount URL.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Uninstall.Model;
using Uninstall.Utilites;
using Uninstall.Utilites.HttpAPI;
using Uninstall.Utilites.Tracing;
using Uninstall.View;
using Uninstall.View.Question.QuestionItem;
using Uninstall.ViewModel.Question.QuestionItem;

namespace Uninstall.ViewModel.Question
{
    class QuestionMainViewModel : ViewModelBase
    {
        public ObservableCollection<QuestionModel> DataList { get; set; }

        QuestionModel selectedItem;

        bool isSubmitEnabled;
        public bool IsSubmitEnabled
        {
            get { return isSubmitEnabled; }
            set { isSubmitEnabled = value; OnPropertyChanged("IsSubmitEnabled"); }
        }

        bool isShowBuyContent;
        public bool IsShowBuyContent
        {
            get { return isShowBuyContent; }
            set { isShowBuyContent = value; OnPropertyChanged(nameof(IsShowBuyContent)); }
        }

        public ICommand CommandSubmit { get; private set; }
        public ICommand CommandBuy { get; private set; }

        string _openUrl = "";
        public QuestionMainViewModel()
        {
            CreateDataList();

            this.CommandSubmit = new RelayCommand(OnSubmit);
            this.CommandBuy = new RelayCommand(OnBuy);
        }

        void CreateDataList()
        {
            DataList = new ObservableCollection<QuestionModel>();
            // The post-increment numbers the questions 1 to 7 in order. The event handlers and
            // OnSubmit branch on these numbers, so reordering the Add calls changes what each
            // answer means.
            int index = 1;
            DataList.Add(new QuestionModel("Uninstalling_Q1", index++));
            DataList.Add(new QuestionModel("Uninstalling_Q2", index++));
            DataList.Add(new QuestionModel("Uninstalling_Q3", index++));
            DataList.Add(new QuestionModel("Uninstalling_Q4", index++));
            DataList.Add(new QuestionModel("Uninstalling_Q5", index++) 
            { Control = new QuestionItem5View() });

            // Questions six and seven get their own views and view models. OnSubmit later casts
            // Control back to these view types to read their answers.
            var question6 = new QuestionItem6View()
            {
                DataContext = new QuestionItem6ViewModel()
            };
            DataList.Add(new QuestionModel("Uninstalling_Q6", index++)
            { Control = question6 });

            var question7 = new QuestionItem7View()
            {
                DataContext = new QuestionItem7ViewModel()
            };
            DataList.Add(new QuestionModel("Uninstalling_Q7", index++)
            { Control = question7 });

            foreach (var item in DataList)
            {
                item.EventItemChecked += Item_EventItemChecked;
                item.EventItemUnChecked += Item_EventItemUnChecked;
                item.EventQuestionUnChecked += Item_EventQuestionItemUnChecked;
            }
        }

        /// <summary>
        /// Recomputes the Submit state from scratch, so it stays enabled while at least one
        /// question is still checked.
        /// </summary>
        void Item_EventItemUnChecked(ModelBase obj)
        {
            bool cheked = false;
            foreach (var item in DataList)
            {
                if (item.IsChecked)
                {
                    cheked = true;
                }
            }
            this.IsSubmitEnabled = cheked;
        }

        /// <summary>
        /// Unchecking question six clears its sub-boxes, and unchecking question five hides the buy
        /// offer.
        /// </summary>
        private void Item_EventQuestionItemUnChecked(QuestionModel obj)
        {
            if (obj.Index == 6)
            {
                var ctrl = obj.Control as QuestionItem6View;
                ctrl.OnUnSelected();
                
            }
            if (obj.Index == 5)
            {
                this.IsShowBuyContent = false;

            }
        }

        void Item_EventItemChecked(ModelBase obj)
        {
            IsSubmitEnabled = true;
            // The buy offer is shown exactly when question five is checked, whichever question
            // raised the event.
            IsShowBuyContent = DataList.FirstOrDefault(p => p.Index == 5 && p.IsChecked) != null;
        }

        void OnSubmit(object obj)
        {
            // Only questions one to four set hasFeedback, and only they are named in the text
            // feedback.
            bool hasFeedback = false;

            // The string is built with "%26", the URL-encoded "&", as separator. With Q1, Q3, Q6
            // (6_2, 6_5) and Q7 "slow" checked, it becomes
            // "selectIndex=1%263%266_2%266_5%26suggest=slow".
            string answerIndexs = "selectIndex=";
            StringBuilder selectSB = new StringBuilder();
            selectSB.Append("Selected: ");

            string suggest = "";
            foreach (var item in DataList)
            {
                if (item.IsChecked == true)
                {
                    switch (item.Index)
                    {
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                            selectSB.Append($"Q{item.Index},");
                            hasFeedback = true;
                            break;
                        default:
                            break;
                    }
                    // Question six adds its sub-answer codes instead of its own number, so
                    // checking it with no sub-box adds nothing.
                    if (item.Index == 6)
                    {
                        var ctrl = item.Control as QuestionItem6View;
                        if (ctrl != null)
                        {
                            List<string> items = ctrl.OnSelected();
                            if (items.Count > 0)
                            {
                                foreach (var subitem in items)
                                {
                                    answerIndexs += $"{subitem}%26";
                                }
                                if (answerIndexs.EndsWith("%26"))
                                {
                                    answerIndexs = answerIndexs.Substring(0, answerIndexs.LastIndexOf("%26"));
                                }
                            }
                        }
                    }
                    else if (item.Index == 7)
                    {
                        var ctrl = item.Control as QuestionItem7View;
                        if (ctrl != null)
                        {
                            var s = ctrl.Suggest.Text;
                            if (!string.IsNullOrEmpty(s))
                            {
                                suggest = s;
                                // Question 6 drops the separator after its last sub-answer, so it
                                // is put back before the free text, which is appended raw.
                                if (!answerIndexs.EndsWith("%26") && answerIndexs != "selectIndex=")
                                {
                                    answerIndexs += "%26";
                                }
                                answerIndexs += "suggest=" + s;
                            }
                        }
                    }
                    else
                    {
                        // Questions one to five each add their own number at this point.
                        answerIndexs += $"{item.Index}%26";
                    }
                }
            }
            if (answerIndexs.EndsWith("%26"))
            {
                answerIndexs = answerIndexs.Substring(0, answerIndexs.LastIndexOf("%26"));
            }

            // With nothing to send, for example only question six checked with no sub-boxes, the
            // method returns before submitting, tracing or switching views.
            if (answerIndexs == "selectIndex=")
            {
                return;
            }

            {//提交所选项
                var form = new System.Collections.Generic.Dictionary<string, string>();
                form.Add("answer", answerIndexs ?? "");
                form.Add("lang", Utilites.LanguageTool.Language);
                form.Add("topic", "Vozard uninstall");
                form.Add("source", "Win");
                if (hasFeedback)
                {
                    // Removes the trailing comma, so "Selected: Q1,Q3," becomes "Selected: Q1,Q3".
                    // hasFeedback guarantees that at least one "Qn," was appended.
                    selectSB.Remove(selectSB.Length - 1, 1);
                    if (!string.IsNullOrEmpty(suggest))
                    {
                        // The question-seven text goes into the feedback only when questions one
                        // to four were also picked.
                        selectSB.Append($"; Suggest: {suggest}");
                    }

                    Utilites.FeedBack feedBack = new Utilites.FeedBack();
                    feedBack.Send(selectSB);

                }

                // The survey form is posted whether or not text feedback was sent.
                ServiceAPI.Submit(form);
            }



            TracingService.Tracing(Uninstall.Utilites.Tracing.Enum.EventCategory.Uninstall_SW, Uninstall.Utilites.Tracing.Enum.EventAction.US_Start_Uninstall, "");
            TracingService.Tracing(Uninstall.Utilites.Tracing.Enum.EventCategory.Uninstall_SW, Uninstall.Utilites.Tracing.Enum.EventAction.US_Submit_Button, "");

            UninstallingView view = new UninstallingView()
            {
                DataContext = new UninstallingViewModel()
            };
            // The questionnaire ends by replacing the current view with the uninstalling view.
            CacheTool.GetMainWindowViewModel().SwitchView(view);
        }

        void OnBuy(object obj)
        {
            // The query values are appended unescaped onto the localized base URL.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append($"{Uninstall.Utilites.LanguageTool.GetResourceString("URL_Discount")}");
            sb.Append($"?product=amo");
            sb.Append($"&os={Uninstall.Utilites.Tracing.GA4Service.Instance.OSVersion}");
            sb.Append($"&v={Uninstall.Utilites.Tracing.GA4Service.Instance.TraceVersion}");
            sb.Append($"&ref=uninstall");
            sb.Append($"&source={Uninstall.Utilites.Tracing.GA4Service.Instance.PSource}");
            sb.Append($"&link={$"landing/vozard-official-exclusive-offer.htm"}");
            // Any exception from launching the URL is caught and ignored, so the questionnaire
            // stays on screen unchanged.
            try
            {
                System.Diagnostics.Process.Start(sb.ToString());
            }
            catch (Exception)
            {
            }
        }
    }
}
